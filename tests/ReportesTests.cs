/*
 * Writes PDF previews, issued and rejected PDFs, reprints from stored XML, and history workbooks
 * through the controllers, then reads each file back to check its content. factura() and
 * notaCredito() build fixed documents in memory, so the text found in the PDF can be matched
 * against known values. The credit note refers to the invoice's key and date, so both keys can be
 * checked together. Every test writes into a folder obtained from Datos.Carpeta.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using OfficeOpenXml;
using UglyToad.PdfPig;
using ViewDesktop.Controller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PDF and Excel reports as the controllers write them: previews, issued and rejected
    /// documents, reprints from the stored XML and the history export. The PDFs are read back
    /// with PdfPig, the workbook with EPPlus.
    /// </summary>
    public class ReportesTests
    {
        // The system image the reports draw: the bundled logo, chosen as the user does.
        public ReportesTests()
        {
            // xunit creates a new instance for each test, so every test starts with the bundled
            // logo as the system image the reports draw.
            new ControllerImagen(new EFImagenRepository()).changeImage(Path.Combine(Directory.GetCurrentDirectory(), "resources", "logo.png"));
        }

        private static string texto(string pdf)
        {
            // The text of all pages is joined with spaces. The tests only check substrings, not
            // layout.
            using (PdfDocument document = PdfDocument.Open(pdf))
                return string.Join(" ", document.GetPages().Select(p => p.Text));
        }

        private static ControllerFacturarCR facturar()
        {
            return new ControllerFacturarCR(new QBInvoiceRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(),
                new EFConfiguracionRepository(), new EFImagenRepository(), new FacturaElectronicaServices(),
                new EFRegistroHistorialRepository(), new MensajeReceptorServices());
        }

        private static FacturaElectronica factura()
        {
            // The numbers agree with each other: 2 × 500 = 1000, tax 130 at Tarifa 13, and a line
            // and document total of 1130.
            return new FacturaElectronica
            {
                Clave = "50601011800310123456700100001010000000077100000077",
                NumeroConsecutivo = "00100001010000000077",
                FechaEmision = new DateTime(2018, 1, 1, 10, 30, 0),
                Emisor = new FacturaElectronicaEmisor
                {
                    Nombre = "Emisora Pruebas SA",
                    Identificacion = new FacturaElectronicaEmisorIdentificacion { Tipo = "02", Numero = "3101234567" },
                    Ubicacion = new FacturaElectronicaEmisorUbicacion { Provincia = 1, Canton = 1, Distrito = 1, Barrio = 1, OtrasSenas = "San Pedro" },
                    Telefono = new FacturaElectronicaEmisorTelefono { CodigoPais = 506, NumTelefono = 22223333 },
                    CorreoElectronico = "emisor@example.com"
                },
                Receptor = new FacturaElectronicaReceptor { Nombre = "Cliente Receptor", Identificacion = new FacturaElectronicaReceptorIdentificacion { Tipo = "01", Numero = "101110111" }, OtrasSenas = "Heredia centro" },
                CondicionVenta = "02",
                PlazoCredito = "30",
                MedioPago = "01",
                DetalleServicio = new[]
                {
                    new FacturaElectronicaLineaDetalle { NumeroLinea = 1, Cantidad = 2, UnidadMedida = "Unid", Detalle = "Tornillo galvanizado", PrecioUnitario = 500, MontoTotal = 1000, SubTotal = 1000,
                        Impuesto = new FacturaElectronicaLineaDetalleImpuesto { Codigo = 1, Tarifa = 13, Monto = 130 }, MontoTotalLinea = 1130 }
                },
                ResumenFactura = new FacturaElectronicaResumenFactura { CodigoMoneda = "CRC", TipoCambio = 1, TotalMercanciasGravadas = 1000, TotalGravado = 1000, TotalVenta = 1000, TotalVentaNeta = 1000, TotalImpuesto = 130, TotalComprobante = 1130 },
                Normativa = new FacturaElectronicaNormativa(),
                Memo = "Entregar en bodega",
                Otros = new FacturaElectronicaOtros { OrdenCompra = "OC-4411", Terminos = "Net 30" }
            };
        }

        private static NotaCreditoElectronica notaCredito()
        {
            FacturaElectronica f = factura();
            // The emisor name, the invoice key and the date are copied from factura(), so the
            // reference section points at that invoice.
            return new NotaCreditoElectronica
            {
                Clave = "50601011800310123456700100001030000000012100000012",
                NumeroConsecutivo = "00100001030000000012",
                FechaEmision = f.FechaEmision,
                Emisor = new NotaCreditoElectronicaEmisor { Nombre = f.Emisor.Nombre, Identificacion = new NotaCreditoElectronicaEmisorIdentificacion { Tipo = "02", Numero = "3101234567" } },
                Receptor = new NotaCreditoElectronicaReceptor { Nombre = "Cliente Receptor" },
                CondicionVenta = "01",
                MedioPago = "01",
                DetalleServicio = new[]
                {
                    new NotaCreditoElectronicaDetalleServicioLineaDetalle { NumeroLinea = 1, Cantidad = 1, UnidadMedida = "Unid", Detalle = "Devolucion tornillo", PrecioUnitario = 500, MontoTotal = 500, SubTotal = 500,
                        Impuesto = new NotaCreditoElectronicaDetalleServicioLineaDetalleImpuesto { Codigo = 1, Tarifa = 13, Monto = 65 }, MontoTotalLinea = 565 }
                },
                ResumenFactura = new NotaCreditoElectronicaResumenFactura { CodigoMoneda = "USD", TipoCambio = 570.5m, TotalMercanciasGravadas = 500, TotalVenta = 500, TotalVentaNeta = 500, TotalImpuesto = 65, TotalComprobante = 565 },
                InformacionReferencia = new NotaCreditoElectronicaInformacionReferencia { TipoDoc = "01", Numero = f.Clave, FechaEmision = f.FechaEmision, Codigo = "03", Razon = "Devolucion de mercaderia" },
                Normativa = new NotaCreditoElectronicaNormativa()
            };
        }

        [Fact]
        public void PreviewsOfInvoiceAndCreditNoteCarryTheDocumentAndTheWatermark()
        {
            string dir = Datos.Carpeta();
            FacturaElectronica f = factura();
            string path = dir;
            // path goes in as the folder and comes back as the full file name. true asks for a
            // preview.
            Assert.True(facturar().buildPdf(f, ref path, true));
            Assert.Equal(dir + "\\factura" + f.Clave + ".pdf", path);
            string pdf = texto(Path.Combine(dir, "factura" + f.Clave + ".pdf"));
            // Amounts are formatted with N2 in the current culture, so the expected text matches
            // however the PDF writes numbers.
            foreach (string esperado in new[] { "Factura Electrónica", "Vista Previa", f.Clave, f.NumeroConsecutivo, "01/01/2018 10:30", "Emisora Pruebas SA", "3101234567",
                "Cliente Receptor", "Heredia centro", "02 Net 30", "Tornillo galvanizado", "Unid", 500m.ToString("N2"), 130m.ToString("N2"), 1130m.ToString("N2"), "CRC", "Entregar en bodega", "OC-4411" })
                Assert.Contains(esperado, pdf);
            // A preview that is not marked rejected carries no rejection stamp.
            Assert.DoesNotContain("RECHAZADO", pdf);
            using (PdfDocument document = PdfDocument.Open(Path.Combine(dir, "factura" + f.Clave + ".pdf")))
                Assert.NotEmpty(document.GetPage(1).GetImages());

            NotaCreditoElectronica nc = notaCredito();
            var controllerNc = new ControllerFacturarNotaCreditoCR(new QBCreditMemoRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(),
                new EFConfiguracionRepository(), new EFImagenRepository(), new EFRegistroHistorialRepository(), new NotaCreditoElectronicaServices());
            path = dir;
            Assert.True(controllerNc.buildPdf(nc, ref path, vistaPrevia: true));
            pdf = texto(Path.Combine(dir, "notaCredito" + nc.Clave + ".pdf"));
            // The credit note prints the referenced invoice key, the reason, the USD currency and
            // its exchange rate.
            foreach (string esperado in new[] { "Nota de Crédito Electrónica", "Vista Previa", nc.Clave, f.Clave, "Devolucion de mercaderia", "Devolucion tornillo", 565m.ToString("N2"), "USD", 570.5m.ToString("N2") })
                Assert.Contains(esperado, pdf);
        }

        [Fact]
        public void IssuedRejectedInvoiceIsMarkedAndAMissingFolderGivesFalse()
        {
            string dir = Datos.Carpeta();
            FacturaElectronica f = factura();
            string path = dir;
            // false means this is not a preview, and the fourth argument marks the document as
            // rejected.
            Assert.True(facturar().buildPdf(f, ref path, false, true));
            string pdf = texto(Path.Combine(dir, "factura" + f.Clave + ".pdf"));
            Assert.Contains("RECHAZADO", pdf);
            Assert.Contains(f.Clave, pdf);
            Assert.DoesNotContain("Vista Previa", pdf);

            path = Path.Combine(dir, "no-existe");
            // A folder that does not exist gives false instead of an exception.
            Assert.False(facturar().buildPdf(f, ref path, false, true));
        }

        [Fact]
        public void ReprintFromStoredXmlWritesThePdfOfEachKind()
        {
            string dir = Datos.Carpeta();
            var controller = new ControllerHistorial(new EFRegistroHistorialRepository(), new FacturaElectronicaServices(), new EFImagenRepository(),
                new EFConfiguracionRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository());
            FacturaElectronica f = factura();
            NotaCreditoElectronica nc = notaCredito();
            // Memo and OtrasSenas differ from the document's own values, so finding them in the
            // PDF shows the reprint takes them from the history record.
            var registro = new RegistroHistorial { Memo = "Memo guardado", MedioPago = "02", Terminos = "Net 15", PlazoCredito = "15", OtrasSenas = "Alajuela oeste" };
            // The second invoice XML sets the debit-note flag, so the same data must print under a
            // different title.
            var documentos = new[]
            {
                new { xml = new FacturaElectronicaServices().BuildXml(f, new Invoice(), false, false).ToString(), titulo = "Factura Electrónica", clave = f.Clave },
                new { xml = new FacturaElectronicaServices().BuildXml(f, new Invoice(), false, true).ToString(), titulo = "Nota de Débito Electrónica", clave = f.Clave },
                new { xml = new NotaCreditoElectronicaServices().BuildXml(nc, new CreditMemo(), false).ToString(), titulo = "Nota de Crédito Electrónica", clave = nc.Clave },
            };
            foreach (var documento in documentos)
            {
                string xml = Path.Combine(dir, "documento.xml");
                // savePdf writes its PDF next to the given XML path, swapping the extension, which
                // is why documento.pdf is read next.
                Assert.True(controller.savePdf(registro, documento.xml, xml));
                string pdf = texto(Path.Combine(dir, "documento.pdf"));
                foreach (string esperado in new[] { documento.titulo, documento.clave, "Memo guardado", "Alajuela oeste", "Emisora Pruebas SA" })
                    Assert.Contains(esperado, pdf);
                // The PDF is deleted so the next iteration cannot pass by reading a stale file.
                File.Delete(Path.Combine(dir, "documento.pdf"));
            }
            // A receiver message is not a kind savePdf prints, so it returns false and writes no
            // PDF.
            Assert.False(controller.savePdf(registro, "<MensajeReceptor><Clave>" + f.Clave + "</Clave></MensajeReceptor>", Path.Combine(dir, "mensaje.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "mensaje.pdf")));
        }

        [Fact]
        public void HistoryExportsWriteOneRowPerRecordAtTheChosenPath()
        {
            string dir = Datos.Carpeta();
            var registros = new List<RegistroHistorial>
            {
                new RegistroHistorial { FechaCreacion = new DateTime(2018, 1, 1), TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA, NumeroConsecutivo = "00100001010000000077", Clave = "506A", NombreEmpresaEmisor = "Emisora Pruebas SA", NombreEmpresaReceptor = "Cliente Receptor", Total = 1130, EstadoFactura = "aceptado" },
                new RegistroHistorial { FechaCreacion = new DateTime(2018, 1, 2), TipoDocumento = RegistroHistorial.TIPO_DOC_NOTACREDITO, NumeroConsecutivo = "00100001030000000012", Clave = "506B", NombreEmpresaEmisor = "Emisora Pruebas SA", NombreEmpresaReceptor = "Otro Cliente", Total = 565, EstadoFactura = "rechazado" },
            };
            var historial = new ControllerHistorial(new EFRegistroHistorialRepository(), new FacturaElectronicaServices(), new EFImagenRepository(),
                new EFConfiguracionRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository());
            var recepcion = new ControllerHistorialRecepcionDocumentos(new EFRegistroHistorialRepository(), new FacturaElectronicaServices(), new EFImagenRepository(),
                new EFConfiguracionRepository(), new EFEmpresaCRRepository());
            // Both records go into the history workbook, and the reception export gets only the
            // first.
            Assert.True(historial.generarReporteHistorial(registros, Path.Combine(dir, "historial.xlsx")));
            Assert.True(recepcion.generarReporteHistorial(registros.Take(1), Path.Combine(dir, "recepcion.xlsx")));

            using (var package = new ExcelPackage(new FileInfo(Path.Combine(dir, "historial.xlsx"))))
            {
                // The worksheet collection is indexed from 1 here.
                var sheet = package.Workbook.Worksheets[1];
                Assert.Single(sheet.Drawings);
                // Cell A1 holds the name of the first stored company, or null when there is none.
                Assert.Equal(new EFEmpresaCRRepository().Empresas.FirstOrDefault()?.Nombre, sheet.Cells[1, 1].Value);
                // Headers sit on row 5 and data starts on row 6, so the second record is on row 7.
                Assert.Equal("Clave", sheet.Cells[5, 4].Value);
                Assert.Equal(new DateTime(2018, 1, 2), sheet.Cells[7, 1].GetValue<DateTime>());
                // Columns 2 to 6 hold type, consecutive number, key, issuer and receiver, in that
                // order.
                Assert.Equal(new object[] { RegistroHistorial.TIPO_DOC_NOTACREDITO, "00100001030000000012", "506B", "Emisora Pruebas SA", "Otro Cliente" }, Enumerable.Range(2, 5).Select(c => sheet.Cells[7, c].Value));
                Assert.Equal(565m, sheet.Cells[7, 7].GetValue<decimal>());
                Assert.Equal("rechazado", sheet.Cells[7, 8].Value);
                // The last used row is 7, so there are exactly two data rows and nothing after
                // them.
                Assert.Equal(7, sheet.Dimension.End.Row);
            }
            using (var package = new ExcelPackage(new FileInfo(Path.Combine(dir, "recepcion.xlsx"))))
                Assert.Equal("506A", package.Workbook.Worksheets[1].Cells[6, 4].Value);
        }
    }
}
