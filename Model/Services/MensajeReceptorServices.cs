using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Concrete;
using Model.Entities;

namespace Model.Services
{
    public class MensajeReceptorServices : IMensajeReceptorServices
    {
        // Envía a Hacienda el mensaje del receptor sobre el documento del proveedor, consulta su estado y
        // lo guarda en el historial; null si Hacienda no lo recibe (LogErrores dice por qué).
        // Síncrono: las vistas esperan con .Result.
        public Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor)
        {
            RegistroHistorial registro = null;
            try
            {
                var recepcion = new RecepcionHacienda();
                XDocument xml = DocumentoXml.crearMensajeReceptor(mensajeReceptor, recepcion.Empresa);
                string json = recepcion.crearJson(mensajeReceptor.Clave, xml, mensajeReceptor.TipoIdentificacionEmisor, mensajeReceptor.CedulaEmisor,
                    recepcion.Empresa.Tipo, recepcion.Empresa.Numero, mensajeReceptor.NumeroConsecutivoReceptor);
                registro = recepcion.registrar(new RegistroHistorial
                {
                    TipoDocumento = RegistroHistorial.TIPO_RECEPCION,
                    Clave = mensajeReceptor.Clave,
                    NumeroConsecutivo = mensajeReceptor.NumeroConsecutivoEmisor,
                    CedulaEmisor = mensajeReceptor.CedulaEmisor,
                    NombreEmpresaEmisor = mensajeReceptor.NombreEmisor,
                    NombreEmpresaReceptor = mensajeReceptor.NombreReceptor,
                    Total = mensajeReceptor.Total
                }, xml, json, true);
                this.LogErrores = recepcion.Error;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                this.LogErrores = ex.Message;
                registro = null;
            }
            return Task.FromResult(registro);
        }

        public string LogErrores { get; private set; }
    }
}
