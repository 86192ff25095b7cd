using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Entities;

namespace Model.Services
{
    public class MensajeReceptorServices : IMensajeReceptorServices
    {
        public Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }
}
