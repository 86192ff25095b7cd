using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Concrete;
using Model.Entities;

namespace Model.Services
{
    public class FacturaElectronicaServices : IFacturaElectronicaServices
    {
        // La nota de débito es una factura bajo su propia raíz y espacio de nombres; firmada con el
        // certificado de la empresa.
        public XDocument BuildXml(FacturaElectronica factura, Invoice invoice, bool includeSign, bool isNotaDeDebito)
        {
            XDocument xml = isNotaDeDebito
                ? DocumentoXml.crear(factura, "NotaDebitoElectronica", DocumentoXml.NsNotaDebito, factura.Receptor?.OtrasSenas)
                : DocumentoXml.crear(factura, "FacturaElectronica", DocumentoXml.NsFactura, factura.Receptor?.OtrasSenas);
            return includeSign ? DocumentoXml.firmar(xml, new EFEmpresaCRRepository().Empresas.FirstOrDefault()) : xml;
        }

        // Firma el comprobante, lo envía a Hacienda y lo guarda en el historial; null si Hacienda no
        // lo recibe (LogErrores dice por qué). Síncrono: las vistas esperan con .Result.
        public Task<RegistroHistorial> Facturar(FacturaElectronica factura, Invoice invoice, bool isNotaDebito, string archivosAdjuntos)
        {
            RegistroHistorial registro = null;
            try
            {
                var recepcion = new RecepcionHacienda();
                XDocument xml = this.BuildXml(factura, invoice, true, isNotaDebito);
                string json = recepcion.crearJson(factura.Clave, xml, factura.Emisor.Identificacion.Tipo, factura.Emisor.Identificacion.Numero,
                    factura.Receptor?.Identificacion?.Tipo, factura.Receptor?.Identificacion?.Numero);
                registro = recepcion.registrar(new RegistroHistorial
                {
                    TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA,
                    TxnID = invoice.TxnID,
                    Clave = factura.Clave,
                    NumeroConsecutivo = factura.NumeroConsecutivo,
                    CedulaEmisor = factura.Emisor.Identificacion.Numero,
                    NombreEmpresaEmisor = factura.Emisor.Nombre,
                    NombreEmpresaReceptor = factura.Receptor?.Nombre,
                    CustomerRef = invoice.CustomerRef,
                    Total = factura.ResumenFactura.TotalComprobante,
                    OtrasSenas = factura.Receptor?.OtrasSenas,
                    Memo = factura.Memo,
                    MedioPago = factura.MedioPago,
                    Terminos = factura.Otros?.Terminos,
                    PlazoCredito = factura.PlazoCredito,
                    ArchivosAdjuntos = archivosAdjuntos
                }, xml, json);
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
