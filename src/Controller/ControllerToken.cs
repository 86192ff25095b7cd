/*
 * Tests the first stored company's API credentials by requesting a token through TokenHacienda,
 * choosing production or test mode from the stored configuration, and returns the token object for
 * the caller to inspect.
 */
using System.Linq;
using Model.Concrete;
using Model.Entities;
using Model.Abstract;

namespace ViewDesktop.Controller
{
    public class ControllerToken
    {
        IConfiguracionRepository configRepository;
        IEmpresaCRRepository empresaRepository;
        public ControllerToken(IConfiguracionRepository configRepository, IEmpresaCRRepository empresaRepository)
        {
            this.configRepository = configRepository;
            this.empresaRepository = empresaRepository;
        }

        public TokenHacienda Test()
        {
            TokenHacienda token = new TokenHacienda();
            Empresa empresa = empresaRepository.Empresas.FirstOrDefault();
            Configuracion configuracion = this.configRepository.getConfiguracion();
            // The null-conditional access passes null credentials when no company exists instead
            // of throwing here.
            token.consultar(empresa?.ApiUsuario, empresa?.ApiClave, configuracion.Produccion);
            return token;
        }
    }
}
