/*
 * Builds, signs, sends and records credit notes, and queries their status. It delegates to
 * DocumentoXml for the XML and to RecepcionHacienda for the company, token, HTTP calls and
 * history. Facturar calls BuildXml with signing on, passes the signed XML to crearJson and then to
 * registrar. Consultar leaves the whole query to RecepcionHacienda.consultarEstado. Both methods
 * overwrite LogErrores.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Concrete;
using Model.Entities;

namespace Model.Services
{
    public class NotaCreditoElectronicaServices : INotaCreditoElectronicaServices
    {
        public XDocument BuildXml(NotaCreditoElectronica notaCredito, CreditMemo creditMemo, bool includeSign)
        {
            XDocument xml = DocumentoXml.crear(notaCredito, "NotaCreditoElectronica", DocumentoXml.NsNotaCredito, notaCredito.Receptor?.OtrasSenas);
            // The signing company is taken as the first stored one, the same way RecepcionHacienda
            // picks its Empresa.
            return includeSign ? DocumentoXml.firmar(xml, new EFEmpresaCRRepository().Empresas.FirstOrDefault()) : xml;
        }

        // Firma la nota de crédito, la envía a Hacienda y la guarda en el historial; null si Hacienda
        // no la recibe (LogErrores dice por qué). Síncrono: las vistas esperan con .Result.
        public Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCredito, CreditMemo creditMemo)
        {
            RegistroHistorial registro = null;
            try
            {
                var recepcion = new RecepcionHacienda();
                XDocument xml = this.BuildXml(notaCredito, creditMemo, true);
                // The receiver fields may be null. crearJson then leaves out the receptor object,
                // since it adds one only for a non-empty number.
                string json = recepcion.crearJson(notaCredito.Clave, xml, notaCredito.Emisor.Identificacion.Tipo, notaCredito.Emisor.Identificacion.Numero,
                    notaCredito.Receptor?.Identificacion?.Tipo, notaCredito.Receptor?.Identificacion?.Numero);
                // registrar returns null without saving when Hacienda does not accept the POST. A
                // null result here therefore means nothing was written to the history.
                registro = recepcion.registrar(new RegistroHistorial
                {
                    TipoDocumento = RegistroHistorial.TIPO_DOC_NOTACREDITO,
                    TxnID = creditMemo.TxnID,
                    Clave = notaCredito.Clave,
                    NumeroConsecutivo = notaCredito.NumeroConsecutivo,
                    CedulaEmisor = notaCredito.Emisor.Identificacion.Numero,
                    NombreEmpresaEmisor = notaCredito.Emisor.Nombre,
                    NombreEmpresaReceptor = notaCredito.Receptor?.Nombre,
                    CustomerRef = creditMemo.CustomerRef,
                    Total = notaCredito.ResumenFactura.TotalComprobante,
                    OtrasSenas = notaCredito.Receptor?.OtrasSenas,
                    Memo = notaCredito.Memo,
                    MedioPago = notaCredito.MedioPago,
                    Terminos = creditMemo.Terminos,
                    PlazoCredito = notaCredito.PlazoCredito
                }, xml, json);
                // A fresh RecepcionHacienda starts with Error null and sets it only on failure, so
                // a successful send clears any earlier LogErrores.
                this.LogErrores = recepcion.Error;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
                this.LogErrores = ex.Message;
                // Exceptions, such as a null Emisor or ResumenFactura or a failing request, end as
                // a null result with the message in LogErrores instead of reaching the caller.
                registro = null;
            }
            return Task.FromResult(registro);
        }

        // Consulta el estado del registro en Hacienda y lo escribe en él; false si la consulta falla.
        public Task<bool> Consultar(RegistroHistorial registro)
        {
            string error;
            bool consultado = RecepcionHacienda.consultarEstado(registro, out error);
            this.LogErrores = error;
            return Task.FromResult(consultado);
        }

        public string LogErrores { get; private set; }
    }
}
