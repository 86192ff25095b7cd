using System;
using System.Linq;
using Model.Entities;

namespace Model.Concrete
{
    /// <summary>
    /// Numbers a document: the 20-digit NumeroConsecutivo (branch 001, terminal 00001, document
    /// type, the company's sequence of that type) and the 50-digit Clave (506, ddMMyy, the issuer's
    /// identification in 12 digits, the consecutive, situation 1 normal, an 8-digit security code).
    /// The sequence is kept on the Empresa and saved on every number given.
    /// </summary>
    public class AlgoritmoClave
    {
        private static Random aleatorio = new Random();
        private Empresa empresa;

        public AlgoritmoClave(Empresa empresa)
        {
            this.empresa = empresa;
        }

        // A debit note is an invoice on the configured debit template.
        public FacturaNumerosGenerados createNumeros(Invoice invoice)
        {
            Configuracion config = new EFConfiguracionRepository().getConfiguracion();
            if (config != null && config.TemplateDebito == invoice.Template)
            {
                return generar("02", ++this.empresa.ConsecutivoNotaDebito);
            }
            return generar("01", ++this.empresa.ConsecutivoFactura);
        }

        public FacturaNumerosGenerados createNumeros(CreditMemo creditMemo)
        {
            return generar("03", ++this.empresa.ConsecutivoNotaCredito);
        }

        // Mensaje 1 Aceptado (05), 2 Aceptado Parcialmente (06), 3 Rechazado (07).
        public FacturaNumerosGenerados createNumeros(MensajeReceptor mensajeReceptor)
        {
            if (mensajeReceptor.Mensaje == 2)
            {
                return generar("06", ++this.empresa.ConsecutivoAceptadoParcial);
            }
            if (mensajeReceptor.Mensaje == 3)
            {
                return generar("07", ++this.empresa.ConsecutivoRechazado);
            }
            return generar("05", ++this.empresa.ConsecutivoAceptado);
        }

        private FacturaNumerosGenerados generar(string tipoDocumento, long consecutivo)
        {
            new EFEmpresaCRRepository().update(this.empresa);
            string numeroConsecutivo = "001" + "00001" + tipoDocumento + consecutivo.ToString("D10");
            string cedula = new string((this.empresa.Numero ?? "").Where(char.IsDigit).ToArray()).PadLeft(12, '0');
            string codigoSeguridad = aleatorio.Next(0, 100000000).ToString("D8");
            FacturaNumerosGenerados numeros = new FacturaNumerosGenerados();
            numeros.NumeroConsecutivo = numeroConsecutivo;
            numeros.Clave = "506" + DateTime.Now.ToString("ddMMyy") + cedula + numeroConsecutivo + "1" + codigoSeguridad;
            return numeros;
        }
    }

    public class XmlFacturaElectronica
    {
        public FacturaElectronica createFromXml(string xml)
        {
            return completar(DocumentoXml.leer<FacturaElectronica>(xml, DocumentoXml.NsFactura));
        }

        // Otros is not in the XML and Receptor is optional in it: both come back non-null.
        internal static FacturaElectronica completar(FacturaElectronica factura)
        {
            if (factura != null)
            {
                factura.Receptor = factura.Receptor ?? new FacturaElectronicaReceptor();
                factura.Otros = new FacturaElectronicaOtros();
            }
            return factura;
        }
    }

    public class XmlNotaDeDebitoCredito
    {
        public FacturaElectronica createFromXml(string xml)
        {
            return XmlFacturaElectronica.completar(DocumentoXml.leer<FacturaElectronica>(xml, DocumentoXml.NsNotaDebito));
        }
    }

    public class XmlNotaCreditoElectronica
    {
        public NotaCreditoElectronica createFromXml(string xml)
        {
            NotaCreditoElectronica notaCredito = DocumentoXml.leer<NotaCreditoElectronica>(xml, DocumentoXml.NsNotaCredito);
            if (notaCredito != null)
            {
                notaCredito.Receptor = notaCredito.Receptor ?? new NotaCreditoElectronicaReceptor();
            }
            return notaCredito;
        }
    }
}
