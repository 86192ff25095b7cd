/*
 * Builds invoices, debit notes and credit notes with ControllerFacturarCR and
 * ControllerFacturarNotaCreditoCR wired to the real repositories, after Datos.EmpresaGuardada has
 * stored the test company. The tests check consecutive numbers and keys against the company's
 * stored counter, write signed XML files and verify them with SignedXml, and exercise the issuer
 * and receiver checks. They also parse built files back with the Xml readers. Numbering state
 * lives in the database, so a test reads the counter before creating documents rather than
 * assuming a value.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Model.Concrete;
using Model.Entities;
using Model.Extensions;
using Model.Services;
using ViewDesktop.Controller;
using ViewDesktop.viewModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The electronic documents through the controllers wired as App wires them: numbering, the
    /// preview XML (signed XAdES-EPES), the wizard's checks and reading the stored XML back.
    /// </summary>
    public class DocumentosTests
    {
        /// <summary>
        /// A new controller with new repositories on each call, so nothing is shared between uses
        /// except what the database stores.
        /// </summary>
        private static ControllerFacturarCR facturas()
        {
            return new ControllerFacturarCR(new QBInvoiceRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(), new EFConfiguracionRepository(),
                new EFImagenRepository(), new FacturaElectronicaServices(), new EFRegistroHistorialRepository(), new MensajeReceptorServices());
        }

        private static ControllerFacturarNotaCreditoCR notasCredito()
        {
            return new ControllerFacturarNotaCreditoCR(new QBCreditMemoRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(), new EFConfiguracionRepository(),
                new EFImagenRepository(), new EFRegistroHistorialRepository(), new NotaCreditoElectronicaServices());
        }

        // The file as written, with its signature checked as the authority checks it.
        private static XmlDocument firmado(string path)
        {
            // PreserveWhitespace keeps the text as it was signed; dropping whitespace would change
            // the canonical form and fail the check.
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.Load(path);
            var firma = new SignedXml(documento);
            // Takes the first ds:Signature element in the document.
            firma.LoadXml((XmlElement)documento.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // The certificate is read from the signature's own KeyInfo, so the file must embed it.
            X509Certificate2 certificado = firma.KeyInfo.OfType<KeyInfoX509Data>().First().Certificates.OfType<X509Certificate2>().First();
            Assert.Equal(SignedXml.XmlDsigRSASHA256Url, firma.SignedInfo.SignatureMethod);
            // A reference of the SignedProperties type is what marks the signature as XAdES.
            Assert.Contains(firma.SignedInfo.References.OfType<Reference>(), r => r.Type == "http://uri.etsi.org/01903#SignedProperties");
            // true checks only the signature value, not a chain of trust, which a self-signed test
            // certificate would not pass.
            Assert.True(firma.CheckSignature(certificado, true));
            return documento;
        }

        [Fact]
        public void NumeracionPorEmpresaYTipo()
        {
            // The counter before this test, since earlier tests have advanced it.
            long anterior = Datos.EmpresaGuardada().ConsecutivoFactura;
            var controller = facturas();
            FacturaElectronica primera = controller.createFactura(Datos.Factura());
            FacturaElectronica segunda = controller.createFactura(Datos.Factura());
            NotaCreditoElectronica nota = notasCredito().createNotaCredito(Datos.NotaCredito());

            // The number is eight fixed characters, the type 01, and the counter padded to ten
            // digits. With anterior 41, the first invoice is 00100001010000000042.
            Assert.Equal("00100001" + "01" + (anterior + 1).ToString("D10"), primera.NumeroConsecutivo);
            Assert.Equal("00100001" + "01" + (anterior + 2).ToString("D10"), segunda.NumeroConsecutivo);
            // The credit note carries type 03 in the same place.
            Assert.Equal("0010000103", nota.NumeroConsecutivo.Substring(0, 10));
            // The stored invoice counter rose by only two, so the credit note does not consume
            // invoice numbers.
            Assert.Equal(anterior + 2, new EFEmpresaCRRepository().Empresas.First().ConsecutivoFactura);
            Assert.Equal(50, segunda.Clave.Length);
            // The first 42 of the 50 key characters are 506, today's ddMMyy, the issuer number
            // padded to 12, the 20-character consecutive, then 1; 3+6+12+20+1 = 42.
            Assert.Equal("506" + DateTime.Now.ToString("ddMMyy") + segunda.Emisor.Identificacion.Numero.PadLeft(12, '0') + segunda.NumeroConsecutivo + "1", segunda.Clave.Substring(0, 42));
        }

        [Fact]
        public void NotaCreditoNumeraDesdeLaEmpresaGuardada()
        {
            // UCListaNotasCredito keeps one controller while invoices are numbered by another.
            Datos.EmpresaGuardada();
            // This controller is created before the invoice below is numbered.
            var notas = notasCredito();
            notas.createNotaCredito(Datos.NotaCredito());
            // Substring(10) drops the eight fixed characters and the type, leaving the counter.
            long factura = long.Parse(facturas().createFactura(Datos.Factura()).NumeroConsecutivo.Substring(10));
            notas.createNotaCredito(Datos.NotaCredito());

            // The second note must not write back the invoice counter it read earlier, which would
            // set the counter below factura.
            Assert.Equal(factura, new EFEmpresaCRRepository().Empresas.First().ConsecutivoFactura);
            // The next invoice continues right after the one numbered between the notes.
            Assert.Equal(factura + 1, long.Parse(facturas().createFactura(Datos.Factura()).NumeroConsecutivo.Substring(10)));
        }

        [Fact]
        public void FacturaYNotaDebitoFirmadas()
        {
            Datos.EmpresaGuardada();
            var controller = facturas();
            Invoice invoice = Datos.Factura();
            FacturaElectronica factura = controller.createFactura(invoice);
            // path starts as the folder, and buildXml replaces it with the path of the written
            // file.
            string carpeta = Datos.Carpeta(), path = carpeta;

            // The last argument true asks for a signed file, which firmado then verifies.
            Assert.True(controller.buildXml(factura, invoice, ref path, true));
            // The file name is factura plus the key, joined to the folder with a backslash.
            Assert.Equal(carpeta + "\\factura" + factura.Clave + ".xml", path);
            XmlElement raiz = firmado(path).DocumentElement;
            Assert.Equal(DocumentoXml.NsFactura, raiz.NamespaceURI);
            // The root's child elements must come in exactly this order, with Signature last.
            Assert.Equal(new[] { "Clave", "NumeroConsecutivo", "FechaEmision", "Emisor", "Receptor", "CondicionVenta", "PlazoCredito", "MedioPago", "DetalleServicio", "ResumenFactura", "Normativa", "Signature" },
                raiz.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName));
            // Numeric location codes are written with two digits, so canton 1 becomes 01.
            Assert.Equal("01", raiz["Emisor"]["Ubicacion"]["Canton"].InnerText);
            // The first line, marked with the Tax code, gets tax code 01.
            Assert.Equal("01", raiz["DetalleServicio"]["LineaDetalle"]["Impuesto"]["Codigo"].InnerText);
            Assert.Equal("100 m norte del parque, Heredia", raiz["Receptor"]["Ubicacion"]["OtrasSenas"].InnerText);
            Assert.Equal("DGT-R-48-2016", raiz["Normativa"]["NumeroResolucion"].InnerText);

            invoice = Datos.Factura();
            // Matches the TemplateDebito that EmpresaGuardada stores, so createFactura makes a
            // debit note.
            invoice.Template = "Nota Debito";
            FacturaElectronica debito = controller.createFactura(invoice);
            path = carpeta;
            // Built unsigned, so it is loaded without the signature check.
            Assert.True(controller.buildXml(debito, invoice, ref path, false));
            var documento = new XmlDocument();
            documento.Load(path);
            Assert.Equal("NotaDebitoElectronica", documento.DocumentElement.LocalName);
            Assert.Equal(DocumentoXml.NsNotaDebito, documento.DocumentElement["Clave"].NamespaceURI);
            // Characters 8 and 9 of the consecutive hold the document type, 02 for a debit note.
            Assert.Equal("02", debito.NumeroConsecutivo.Substring(8, 2));
        }

        [Fact]
        public void NotaCreditoFirmadaConReferencia()
        {
            Datos.EmpresaGuardada();
            var controller = notasCredito();
            CreditMemo creditMemo = Datos.NotaCredito();
            NotaCreditoElectronica nota = controller.createNotaCredito(creditMemo);
            // A 50-character reference number, the same length as a key.
            nota.InformacionReferencia = new NotaCreditoElectronicaInformacionReferencia { TipoDoc = "01", Numero = new string('5', 50), FechaEmision = new DateTime(2024, 1, 10), Codigo = "03", Razon = "Devolución" };
            string path = Datos.Carpeta();

            Assert.True(controller.buildXml(nota, creditMemo, ref path, true));
            XmlElement raiz = firmado(path).DocumentElement;
            Assert.Equal(DocumentoXml.NsNotaCredito, raiz.NamespaceURI);
            // Skip(9) passes the first nine children; InformacionReferencia must sit between
            // ResumenFactura and Normativa.
            Assert.Equal("ResumenFactura,InformacionReferencia,Normativa,Signature", string.Join(",", raiz.ChildNodes.OfType<XmlElement>().Skip(9).Select(e => e.LocalName)));
            Assert.Equal(new[] { "TipoDoc", "Numero", "FechaEmision", "Codigo", "Razon" }, raiz["InformacionReferencia"].ChildNodes.OfType<XmlElement>().Select(e => e.LocalName));
            // The reference date is written without a time zone offset.
            Assert.Equal("2024-01-10T00:00:00", raiz["InformacionReferencia"]["FechaEmision"].InnerText);
        }

        [Fact]
        public void EmisorYReceptorValidados()
        {
            FacturaElectronica factura = FactoryFacturaElectronica.createFrom(Datos.Factura(), Datos.Empresa(), Datos.Cliente());
            string mensaje = "";
            // With && the receiver is checked only if the issuer passes; both pass here and leave
            // mensaje empty.
            Assert.True(factura.Emisor.IsValid(ref mensaje) && factura.Receptor.IsValid(ref mensaje));
            Assert.True(FactoryNotaCreditoElectronica.createFrom(Datos.NotaCredito(), Datos.Empresa(), Datos.Cliente()).Emisor.IsValid());
            Assert.Equal("", mensaje);

            factura.Emisor.CorreoElectronico = "facturas";
            factura.Emisor.Ubicacion.OtrasSenas = null;
            factura.Emisor.Identificacion.Numero = "310112345";
            Assert.False(factura.Emisor.IsValid(ref mensaje));
            // Each failed check appends one line ending in a newline. Three problems give three
            // lines: an address without a domain, no other signs, and a nine-digit number.
            Assert.Equal(3, mensaje.Split('\n').Length - 1);
            Assert.Contains("correo electrónico del emisor", mensaje);
            mensaje = "";
            // An empty name fails the receiver check.
            factura.Receptor.Nombre = "";
            Assert.False(factura.Receptor.IsValid(ref mensaje));
            Assert.Contains("nombre del receptor", mensaje);

            factura.MedioPago = null;
            // The view model's check also reports a missing payment method.
            Assert.False(new FacturaElectronicaViewModel { FacturaElectronica = factura }.isValid(ref mensaje));
            Assert.Contains("medio de pago", mensaje);
        }

        [Fact]
        public void DocumentosLeidosDelXml()
        {
            Datos.EmpresaGuardada();
            var controller = facturas();
            Invoice invoice = Datos.Factura();
            // A discount line of -10 on taxed goods, marked IsDescuento, with no quantity or
            // price.
            invoice.Items.Add(new InvoiceItem { Concepto = "Descuento", Unidad = "", Importe = -10, SalesTaxCode = "Tax", IsDescuento = true });
            FacturaElectronica factura = controller.createFactura(invoice);
            string path = Datos.Carpeta();
            // Signed, so the reader below parses a file that contains a Signature element.
            Assert.True(controller.buildXml(factura, invoice, ref path, true));

            FacturaElectronica leida = new XmlFacturaElectronica().createFromXml(File.ReadAllText(path));
            // Amounts are read back with five decimals, so the total is compared after rounding to
            // five places.
            Assert.Equal(Math.Round(factura.ResumenFactura.TotalComprobante, 5), leida.ResumenFactura.TotalComprobante);
            // The discount of 10 is spread over the lines by amount. The first line holds 200 of
            // 300, so it gets 10 × 200 / 300 = 6.66667.
            Assert.Equal(6.66667m, leida.DetalleServicio[0].MontoDescuento);
            Assert.Equal(factura.DetalleServicio.Select(l => l.Detalle), leida.DetalleServicio.Select(l => l.Detalle));
            Assert.Equal(factura.Emisor.Identificacion.Numero, leida.Emisor.Identificacion.Numero);
            Assert.Equal(factura.Receptor.Ubicacion.Distrito, leida.Receptor.Ubicacion.Distrito);
            Assert.Equal(factura.Clave, leida.Clave);
            Assert.NotNull(leida.Otros);

            invoice = Datos.Factura();
            invoice.Template = "Nota Debito";
            FacturaElectronica debito = controller.createFactura(invoice);
            // Province 0 leaves out the receiver's location, so the reader returns a null
            // Ubicacion.
            debito.Receptor.Ubicacion.Provincia = 0;
            path = Datos.Carpeta();
            Assert.True(controller.buildXml(debito, invoice, ref path, false));
            // Debit notes are read with their own reader, which still returns a
            // FacturaElectronica.
            FacturaElectronica debitoLeido = new XmlNotaDeDebitoCredito().createFromXml(File.ReadAllText(path));
            Assert.Equal(debito.NumeroConsecutivo, debitoLeido.NumeroConsecutivo);
            Assert.Null(debitoLeido.Receptor.Ubicacion);

            var notaController = notasCredito();
            CreditMemo creditMemo = Datos.NotaCredito();
            NotaCreditoElectronica nota = notaController.createNotaCredito(creditMemo);
            // Even without a receiver, the note reads back with a non-null Receptor.
            nota.Receptor = null;
            path = Datos.Carpeta();
            Assert.True(notaController.buildXml(nota, creditMemo, ref path, false));
            NotaCreditoElectronica notaLeida = new XmlNotaCreditoElectronica().createFromXml(File.ReadAllText(path));
            Assert.Equal(nota.ResumenFactura.TotalComprobante, notaLeida.ResumenFactura.TotalComprobante);
            Assert.NotNull(notaLeida.Receptor);
            // Malformed XML yields null rather than an exception.
            Assert.Null(new XmlFacturaElectronica().createFromXml("<FacturaElectronica"));
        }
    }
}
