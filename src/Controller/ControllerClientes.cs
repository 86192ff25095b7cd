/*
 * Wraps an IEmpresaCRRepository so the view can list, create, update and delete Empresa records
 * treated as clients; every method delegates directly to the repository passed to the constructor.
 */
using System.Collections.Generic;
using Model.Entities;
using Model.Abstract;

namespace ViewDesktop.Controller
{
    public class ControllerClientes
    {
        IEmpresaCRRepository repository;

        public ControllerClientes(IEmpresaCRRepository repository)
        {
            this.repository = repository;
        }

        public IEnumerable<Empresa> getListEmpresasClientes()
        {
            return this.repository.Empresas;
        }

        /// <summary>
        /// The new record is saved at once under the placeholder name "N/D", so the caller receives
        /// an already-persisted entity to edit and later hand to saveChanges.
        /// </summary>
        public Empresa addEmpresaCliente()
        {
            Empresa empresa = new Empresa();
            empresa.Nombre = "N/D";
            this.repository.save(empresa);
            return empresa;
        }

        public void saveChanges(Empresa empresa)
        {
            this.repository.update(empresa);
        }

        /// <summary>
        /// Removes each Empresa yielded by the repository's Empresas sequence one at a time through
        /// remove.
        /// </summary>
        public void removeAllEmpresasCliente()
        {
            IEnumerable<Empresa> list = this.getListEmpresasClientes();
            foreach(Empresa empresa in list)
            {
                this.repository.remove(empresa);
            }
        }

        public void removeEmpresasCliente(Empresa empresa)
        {
            this.repository.remove(empresa);
        }
    }
}
