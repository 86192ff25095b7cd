/*
 * Drives the user, history and invoice controllers against the real repositories and reads what
 * they mail as .eml files in the pickup folder Buzon. Each test lists that folder before sending,
 * and mensajeNuevo then takes the single file added since, so only one mail may be written between
 * the two calls. documento builds a history record from a freshly numbered invoice of the saved
 * test company. facturaDe creates that invoice through ControllerFacturarCR, which advances the
 * stored invoice counter.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Model.Concrete;
using Model.Services;
using Model.Entities;
using ViewDesktop;
using ViewDesktop.Controller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Mails, written by NetMail into the pickup directory that tests/App.config names.
    /// </summary>
    public class CorreoTests
    {
        /// <summary>
        /// Must name the same folder as the SMTP pickup directory of the test configuration, or
        /// mensajes finds nothing.
        /// </summary>
        public const string Buzon = "/tmp/facturacion-tests/mail";

        public static string[] mensajes()
        {
            return Directory.GetFiles(Buzon, "*.eml");
        }

        /// <summary>
        /// The text of the one message written since the list antes was taken.
        /// </summary>
        public static string mensajeNuevo(string[] antes)
        {
            // Single throws unless exactly one new .eml appeared, for example none when the send
            // failed or two when another mail was written in between.
            return File.ReadAllText(mensajes().Except(antes).Single());
        }

        [Fact]
        public void UserPasswordIsMailedAndStored()
        {
            var controller = new ControllerUser(new EFUserRepository());
            User user = controller.addUser();
            // UserId keeps the name unique per run.
            user.Name = "correo" + user.UserId;
            user.PersonalInformation.Email = "";
            // With an empty address the mail is refused, and no password is assigned to the user.
            Assert.False(controller.sendMail(user));
            Assert.Null(user.Password);

            user.PersonalInformation.Email = user.Name + "@example.com";
            string[] antes = mensajes();
            Assert.True(controller.sendMail(user));
            string mensaje = mensajeNuevo(antes);
            // Takes the text between the first and second blank line, the body after the headers,
            // which must be one base64 block decoded as UTF-8.
            string cuerpo = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Split(mensaje, @"\r?\n\r?\n", RegexOptions.None)[1]));
            // The password is mailed as 36 hex digits and dashes after "Contraseña: ".
            string password = Regex.Match(cuerpo, @"Contraseña: ([0-9a-f-]{36})").Groups[1].Value;
            Assert.True(new ControllerUser(new EFUserRepository()).login(user.Name, password));
            // The stored password differs from the bare MD5 of the mailed one, so it is kept in
            // another form while login still accepts it.
            Assert.NotEqual(user.GetPasswordInMD5(password), Session.getCurrentUser().Password);
            // Ends the session that login opened, so it does not carry into other tests.
            Session.destroy();
        }

        private static ControllerHistorial historial()
        {
            return new ControllerHistorial(new EFRegistroHistorialRepository(), new FacturaElectronicaServices(), new EFImagenRepository(),
                new EFConfiguracionRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository());
        }

        // An invoice of the test company to the given customer, as the history stores it.
        private static RegistroHistorial documento(string customerRef)
        {
            // Saves the test company and debit template first, so createFactura has an issuer and
            // a counter to number from.
            Datos.EmpresaGuardada();
            Invoice invoice = Datos.Factura();
            invoice.CustomerRef = customerRef;
            FacturaElectronica factura = facturaDe(invoice);
            return new RegistroHistorial
            {
                TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA, Clave = factura.Clave, NumeroConsecutivo = factura.NumeroConsecutivo,
                CustomerRef = customerRef, Total = factura.ResumenFactura.TotalComprobante, NombreEmpresaEmisor = factura.Emisor.Nombre,
                FacturaXml = new FacturaElectronicaServices().BuildXml(factura, invoice, false, false).ToString(),
                RespuestaXml = "<MensajeHacienda><Mensaje>1</Mensaje></MensajeHacienda>"
            };
        }

        private static FacturaElectronica facturaDe(Invoice invoice)
        {
            return new ControllerFacturarCR(new QBInvoiceRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(),
                new EFConfiguracionRepository(), new EFImagenRepository(), new FacturaElectronicaServices(),
                new EFRegistroHistorialRepository(), new MensajeReceptorServices()).createFactura(invoice);
        }

        [Fact]
        public void DocumentIsMailedWithItsFilesAndTheExtraAttachmentsThatExist()
        {
            RegistroHistorial registro = documento("Juan Pérez");
            string carpeta = Datos.Carpeta(), adjunto = Path.Combine(carpeta, "orden.txt");
            File.WriteAllText(adjunto, "orden de compra");
            registro.ArchivosAdjuntos = adjunto + ";" + Path.Combine(carpeta, "no-existe.txt") + ";";
            string[] antes = mensajes();

            // Cc takes addresses separated by ';'. The two XML files and the PDF are given as
            // paths in carpeta, and the last argument repeats the extra attachments.
            Assert.True(historial().sendMail(registro, "juan@correo.cr", "ana@correo.cr;luis@correo.cr", carpeta + "\\factura.xml",
                carpeta + "\\respuesta.xml", carpeta + "\\factura.pdf", "Factura", registro.ArchivosAdjuntos));
            string mensaje = mensajeNuevo(antes);
            Assert.Contains("To: juan@correo.cr", mensaje);
            Assert.Matches("Cc: ana@correo.cr, ?luis@correo.cr", mensaje);
            foreach (string nombre in new[] { "factura.xml", "respuesta.xml", "factura.pdf", "orden.txt" })
                Assert.Contains("name=" + nombre, mensaje);
            // The listed file that does not exist is skipped rather than failing the send.
            Assert.DoesNotContain("no-existe", mensaje);
            // The PDF is written into the folder during the send.
            Assert.True(File.Exists(Path.Combine(carpeta, "factura.pdf")));

            // An empty To address makes sendMail return false.
            Assert.False(historial().sendMail(registro, "", "", carpeta + "\\f.xml", carpeta + "\\r.xml", carpeta + "\\f.pdf", "Factura", ""));
        }

        [Fact]
        public void AutomaticMailGoesToTheCustomersFirstAddressWithTheOthersInCopy()
        {
            RegistroHistorial registro = documento("Distribuidora Central");
            var configuracion = new ControllerConfiguracion(new EFConfiguracionRepository());
            // sendAutomaticMail takes its files from the configured invoice folder, so that folder
            // is pointed at a fresh one and saved first.
            configuracion.Configuracion.CarpetaFactura = Datos.Carpeta();
            configuracion.update();
            string[] antes = mensajes();
            historial().sendAutomaticMail(registro);
            string mensaje = mensajeNuevo(antes);
            // The customer's first address goes in To and the other one in Cc.
            Assert.Contains("To: compras@central.cr", mensaje);
            Assert.Contains("Cc: conta@central.cr", mensaje);
            // Automatic attachment names come from the key: key.xml, Respuesta plus key.xml, and
            // key.pdf.
            foreach (string nombre in new[] { registro.Clave + ".xml", "Respuesta" + registro.Clave + ".xml", registro.Clave + ".pdf" })
                Assert.Contains("name=" + nombre, mensaje);
        }

        [Fact]
        public void SupplierAnswerIsMailedWithBothXmlFiles()
        {
            RegistroHistorial registro = documento("Juan Pérez");
            // Marks the record as a received supplier document, the kind answered with
            // sendMailRecepcion.
            registro.TipoDocumento = RegistroHistorial.TIPO_RECEPCION;
            string carpeta = Datos.Carpeta();
            string[] antes = mensajes();
            // A reception mail carries the document XML and the answer XML, but no PDF.
            Assert.True(historial().sendMailRecepcion(registro, "proveedor@correo.cr", "", carpeta + "\\documento.xml", carpeta + "\\respuesta.xml", "Respuesta"));
            string mensaje = mensajeNuevo(antes);
            Assert.Contains("To: proveedor@correo.cr", mensaje);
            Assert.Contains("name=documento.xml", mensaje);
            Assert.Contains("name=respuesta.xml", mensaje);
        }
    }
}
