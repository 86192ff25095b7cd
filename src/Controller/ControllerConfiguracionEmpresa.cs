/*
 * Supplies the company used as the system's own configuration: it reads the first stored Empresa,
 * creates and saves a placeholder when none exists, and writes edits back through the same
 * repository.
 */
using System.Linq;
using Model.Abstract;
using Model.Entities;
namespace ViewDesktop.Controller
{
    public class ControllerConfiguracionEmpresa
    {
        IEmpresaCRRepository repository;

        public ControllerConfiguracionEmpresa(IEmpresaCRRepository repository)
        {
            this.repository = repository;
        }


        /// <summary>
        /// On an empty repository a company named "No definido" is saved and returned, so the
        /// result is never null.
        /// </summary>
        public Empresa getEmpresa()
        {
            Empresa empresa = repository.Empresas.FirstOrDefault();
            if (empresa == null)
            {
                empresa = createEmpresa();
            }
            return empresa;
        }

        private Empresa createEmpresa()
        {
            Empresa empresa = new Empresa();
            empresa.Nombre = "No definido";
            this.repository.save(empresa);
            return empresa;
        }

        public void update(Empresa empresa)
        {
            this.repository.update(empresa);
        }
    }
}
