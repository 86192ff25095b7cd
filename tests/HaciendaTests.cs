/*
 * Runs the controllers that talk to the tax authority's token, reception and status services,
 * resolved through a Ninject kernel that binds each repository and service interface to its
 * concrete class. empresa() sets the stored company's API password and identification before a
 * test and resets them to the defaults at its end. A test that breaks the credentials therefore
 * leaves later tests working. Each issued or answered document ends up in the history table, which
 * guardado reads back by key and aceptado compares with the accepted state the server returns.
 */
using System;
using System.IO;
using System.Linq;
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using Ninject;
using ViewDesktop.Controller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that talk to the authority, run from the controllers (wired as App wires them) against
    /// the stand-in server that tests/run.sh starts with the test company's API user.
    /// </summary>
    public class HaciendaTests
    {
        private static StandardKernel kernel()
        {
            // Transient bindings give each Get a new controller with new repositories, built
            // through constructors that take these interfaces.
            var kernel = new StandardKernel();
            kernel.Bind<IEmpresaCRRepository>().To<EFEmpresaCRRepository>().InTransientScope();
            kernel.Bind<ICustomerRepository>().To<QBCustomerRepository>().InTransientScope();
            kernel.Bind<IImagenRepository>().To<EFImagenRepository>().InTransientScope();
            kernel.Bind<IConfiguracionRepository>().To<EFConfiguracionRepository>().InTransientScope();
            kernel.Bind<IInvoiceRepository>().To<QBInvoiceRepository>().InTransientScope();
            kernel.Bind<ICreditMemoRepository>().To<QBCreditMemoRepository>().InTransientScope();
            kernel.Bind<IRegistroHistorialRepository>().To<EFRegistroHistorialRepository>().InTransientScope();
            kernel.Bind<IFacturaElectronicaServices>().To<FacturaElectronicaServices>().InTransientScope();
            kernel.Bind<INotaCreditoElectronicaServices>().To<NotaCreditoElectronicaServices>().InTransientScope();
            kernel.Bind<IMensajeReceptorServices>().To<MensajeReceptorServices>().InTransientScope();
            return kernel;
        }

        // The stored company set to the test company, with the given API password and identification.
        private static void empresa(string apiClave = "clave-pruebas", string numero = "3101123456")
        {
            // Also resets every other company field and the debit template.
            Empresa empresa = Datos.EmpresaGuardada();
            empresa.ApiClave = apiClave;
            empresa.Numero = numero;
            new EFEmpresaCRRepository().update(empresa);
        }

        private static RegistroHistorial guardado(string clave)
        {
            // Single throws when no record, or more than one, has the key.
            return new EFRegistroHistorialRepository().getAll().Single(h => h.Clave == clave);
        }

        private static void aceptado(RegistroHistorial registro, string tipo, string raiz)
        {
            RegistroHistorial g = guardado(registro.Clave);
            // Type, state, rejection flag and status are compared as one array, so a failure shows
            // all four together.
            Assert.Equal(new object[] { tipo, "aceptado", false, "Aceptado" }, new object[] { g.TipoDocumento, g.EstadoFactura, g.IsRechazado, g.EstatusFactura });
            Assert.Contains("<Mensaje>1</Mensaje>", g.RespuestaXml);
            Assert.Contains("<" + raiz + " ", g.FacturaXml);
            // The JSON of the server's answer and of the request are both stored.
            Assert.Contains("\"ind-estado\":\"aceptado\"", g.JsonRespuesta);
            Assert.Contains("\"comprobanteXml\"", g.JsonEnvio);
        }

        [Fact]
        public void TokenIsGrantedOnlyToTheRightCredentials()
        {
            empresa();
            // Test requests a token with the stored API user and password.
            TokenHacienda token = kernel().Get<ControllerToken>().Test();
            Assert.False(token.IsFail);
            Assert.False(string.IsNullOrEmpty(token.accessToken));

            empresa("otra");
            token = kernel().Get<ControllerToken>().Test();
            // A wrong password gives a failed token that carries the server's reason and no access
            // token.
            Assert.Equal(new object[] { true, "Invalid user credentials", null }, new object[] { token.IsFail, token.FailDescription, token.accessToken });
            // Restores the valid password for later tests.
            empresa();
        }

        [Fact]
        public void IssuedDocumentsAreAcceptedAndKeptInTheHistory()
        {
            empresa();
            var controller = kernel().Get<ControllerFacturarCR>();
            DateTime desde = new DateTime(2024, 2, 1), hasta = new DateTime(2024, 2, 29);
            // Exactly one invoice of February 2024 has RefNumber 1004.
            Invoice invoice = controller.searchInvoices(desde, hasta).Single(i => i.RefNumber == "1004");
            FacturaElectronica factura = controller.createFactura(invoice);
            // facturar sends and stores the invoice, and the third argument becomes the record's
            // ArchivosAdjuntos.
            RegistroHistorial registro = controller.facturar(factura, invoice, "/tmp/anexo.pdf").Result;
            aceptado(registro, RegistroHistorial.TIPO_DOC_FACTURA, "FacturaElectronica");
            Assert.Equal(new object[] { invoice.TxnID, factura.NumeroConsecutivo, "Juan Pérez", 30m, "/tmp/anexo.pdf" },
                new object[] { registro.TxnID, registro.NumeroConsecutivo, registro.CustomerRef, registro.Total, registro.ArchivosAdjuntos });
            // Once issued, the invoice no longer appears in the search of its period.
            Assert.Empty(controller.searchInvoices(desde, hasta));
            // The same document again is refused by the reception API.
            Assert.Null(controller.facturar(factura, invoice, "").Result);
            // The controller returns null and keeps the server's reason in its log.
            Assert.Contains("ya fue recibido", controller.getLog());

            Invoice debito = Datos.Factura();
            debito.Template = "Nota Debito";
            // A debit note is stored with the invoice document type but with a
            // NotaDebitoElectronica root.
            aceptado(controller.facturar(controller.createFactura(debito), debito, "").Result, RegistroHistorial.TIPO_DOC_FACTURA, "NotaDebitoElectronica");

            var notas = kernel().Get<ControllerFacturarNotaCreditoCR>();
            CreditMemo creditMemo = Datos.NotaCredito();
            NotaCreditoElectronica nota = notas.createNotaCredito(creditMemo);
            // The note refers to the accepted invoice by its key.
            nota.InformacionReferencia = new NotaCreditoElectronicaInformacionReferencia { TipoDoc = "01", Numero = factura.Clave, FechaEmision = DateTime.Now, Codigo = "01", Razon = "Anula" };
            aceptado(notas.facturar(nota, creditMemo).Result, RegistroHistorial.TIPO_DOC_NOTACREDITO, "NotaCreditoElectronica");
            Assert.Null(notas.facturar(nota, creditMemo).Result);
            // The notes controller keeps its errors in getLogErrores rather than getLog.
            Assert.Contains("ya fue recibido", notas.getLogErrores());

            // An issuer other than the taxpayer of the API user: received, then rejected with the reason.
            empresa(numero: "3101999999");
            invoice = Datos.Factura();
            registro = controller.facturar(controller.createFactura(invoice), invoice, "").Result;
            // The record is still stored, flagged as rejected, with the reason in its answer XML.
            Assert.True(guardado(registro.Clave).IsRechazado);
            Assert.Contains("no corresponde al usuario", guardado(registro.Clave).RespuestaXml);
            // Restores the identification of the API user's taxpayer.
            empresa();
        }

        [Fact]
        public void StatusQueryUpdatesTheStoredRecordOnlyWhenItSucceeds()
        {
            empresa();
            var facturar = kernel().Get<ControllerFacturarCR>();
            Invoice invoice = Datos.Factura();
            // Issues an invoice and reloads its stored record by key.
            RegistroHistorial registro = guardado(facturar.facturar(facturar.createFactura(invoice), invoice, "").Result.Clave);
            // Clearing the state and the answer leaves the record as if no status had come back
            // yet.
            registro.EstadoFactura = registro.RespuestaXml = null;
            new EFRegistroHistorialRepository().update(registro);

            var historial = kernel().Get<ControllerHistorial>();
            // consultar asks for the status by key and, on success, writes the state and the
            // answer into the stored record.
            Assert.True(historial.consultar(registro).Result);
            Assert.Equal("aceptado", guardado(registro.Clave).EstadoFactura);
            Assert.Contains("<MensajeHacienda", guardado(registro.Clave).RespuestaXml);

            // A key of fifty nines that the server has never received.
            var desconocido = new RegistroHistorial { TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA, Clave = new string('9', 50), EstadoFactura = "procesando", FechaCreacion = DateTime.Now };
            new EFRegistroHistorialRepository().save(desconocido);
            Assert.False(historial.consultar(desconocido).Result);
            // A failed query leaves the stored state untouched.
            Assert.Equal("procesando", guardado(desconocido.Clave).EstadoFactura);
        }

        // A supplier's invoice to the given receiver, as the supplier's program writes it.
        private static string documentoProveedor(int n, string cedulaReceptor)
        {
            // The 50-character key is 506, today's ddMMyy, the issuer 3101999999 padded to twelve,
            // and a 20-character consecutive ending in n as three digits, then 1 and eight more
            // digits. With n = 7 the consecutive is 00100001010000000007.
            string clave = "506" + DateTime.Now.ToString("ddMMyy") + "003101999999" + "00100001010000000" + n.ToString("D3") + "1" + "87654321";
            string path = Path.Combine(Datos.Carpeta(), "proveedor.xml");
            // Substring(21, 20) takes the consecutive back out of the key, after its first 3 + 6 +
            // 12 characters.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<FacturaElectronica xmlns=\"" + DocumentoXml.NsFactura + "\">"
                + "<Clave>" + clave + "</Clave><NumeroConsecutivo>" + clave.Substring(21, 20) + "</NumeroConsecutivo><FechaEmision>2024-02-05T10:00:00-06:00</FechaEmision>"
                + "<Emisor><Nombre>Proveedor S.A.</Nombre><Identificacion><Tipo>02</Tipo><Numero>3101999999</Numero></Identificacion></Emisor>"
                + "<Receptor><Nombre>Empresa de Pruebas S.A.</Nombre><Identificacion><Tipo>02</Tipo><Numero>" + cedulaReceptor + "</Numero></Identificacion><CorreoElectronico>facturas@pruebas.cr</CorreoElectronico></Receptor>"
                + "<ResumenFactura><TotalImpuesto>13.00000</TotalImpuesto><TotalComprobante>113.00000</TotalComprobante></ResumenFactura></FacturaElectronica>");
            return path;
        }

        [Fact]
        public void SupplierDocumentsAreAnsweredWithEachMessage()
        {
            empresa();
            var controller = kernel().Get<ControllerRecepcionDocumentos>();
            string error;
            string texto = Path.Combine(Datos.Carpeta(), "notas.txt");
            File.WriteAllText(texto, "no es un documento electrónico");
            // A file that is not a document gives a result that isValid rejects with a read error.
            Assert.False(controller.isValid(controller.extractDocument(texto), out error));
            Assert.Equal("Error al leer documento.", error);

            // A receiver number other than the stored company's is rejected with a message about
            // the cédula.
            MensajeReceptor ajeno = controller.extractDocument(documentoProveedor(900, "3101555555"));
            Assert.False(controller.isValid(ajeno, out error));
            Assert.Contains("cédula", error);

            // Messages 1, 2 and 3 each answer a different supplier document.
            foreach (int mensaje in new[] { 1, 2, 3 })
            {
                MensajeReceptor documento = controller.extractDocument(documentoProveedor(mensaje, "3101123456"));
                Assert.True(controller.isValid(documento, out error));
                // Mensaje is the answer code that is sent and written into the stored XML.
                documento.Mensaje = mensaje;
                RegistroHistorial registro = controller.send(documento).Result;
                Assert.NotNull(registro);
                Assert.Equal(new object[] { RegistroHistorial.TIPO_RECEPCION, "Proveedor S.A.", 113m, "aceptado" },
                    new object[] { registro.TipoDocumento, registro.NombreEmpresaEmisor, registro.Total, registro.EstadoFactura });
                Assert.Contains("<Mensaje>" + mensaje + "</Mensaje>", registro.FacturaXml);
                // The answer's consecutive carries type 05, 06 or 07 for message 1, 2 or 3: "0" +
                // (4 + 1) gives 05.
                Assert.Equal("0" + (4 + mensaje), documento.NumeroConsecutivoReceptor.Substring(8, 2));
                // The answered document shows up in the reception history.
                Assert.Contains(kernel().Get<ControllerHistorialRecepcionDocumentos>().getAll(), h => h.Clave == documento.Clave);
                // Validating it again fails because its key is already in the history.
                Assert.False(controller.isValid(documento, out error));
                Assert.Contains("previamente", error);
            }

            // The issuer is known by its identification: a document answered already is not sent
            // again under another name, and one without a receiver is refused.
            MensajeReceptor renombrado = controller.extractDocument(documentoProveedor(4, "3101123456"));
            // A record with the same key and issuer cédula, but under another name, is stored
            // first.
            new EFRegistroHistorialRepository().save(new RegistroHistorial { TipoDocumento = RegistroHistorial.TIPO_RECEPCION, Clave = renombrado.Clave, CedulaEmisor = "3101999999", NombreEmpresaEmisor = "Proveedor Anterior S.A.", FechaCreacion = DateTime.Now });
            // send returns null for a key that has already been answered.
            Assert.Null(controller.send(renombrado).Result);
            renombrado.CedulaReceptor = null;
            // A missing receiver number fails validation.
            Assert.False(controller.isValid(renombrado, out error));
        }
    }
}
