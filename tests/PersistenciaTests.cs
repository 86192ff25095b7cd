/*
 * Checks that writes made through the EF-backed controllers survive a round trip to the database.
 * Users, configuration, company data, the logo, history records and log entries are each read back
 * through a fresh controller or repository, so nothing already held in memory can stand in for the
 * stored row. All tests share one database and the static Session. Tests that log in end with
 * Session.destroy, so a current user never carries over into another test. Values that later
 * assertions depend on, such as Produccion, the company name and the logo, are set back before a
 * test ends.
 */
using System;
using System.IO;
using System.Linq;
using Model.Concrete;
using Model.Entities;
using MySql.Data.MySqlClient;
using ViewDesktop;
using ViewDesktop.Controller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs kept in MySQL, run through the controllers with the real EF repositories against
    /// the test database that tests/run.sh makes.
    /// </summary>
    public class PersistenciaTests
    {
        [Fact]
        public void DatabaseExistsOnlyWhenItIsThere()
        {
            using (var context = new EFDbContext())
            {
                Assert.True(context.Database.Exists());
                // Same server and credentials as the test context, but the database name gets a
                // GUID suffix, so it names a schema that cannot have been created and Exists must
                // answer false.
                var builder = new MySqlConnectionStringBuilder(context.Database.Connection.ConnectionString) { Database = "no_existe_" + Guid.NewGuid().ToString("N") };
                // Passing true lets the DbContext own the MySqlConnection, so disposing the
                // context also disposes the connection.
                using (var missing = new System.Data.Entity.DbContext(new MySqlConnection(builder.ConnectionString), true))
                {
                    Assert.False(missing.Database.Exists());
                }
            }
        }

        [Fact]
        public void LoginAcceptsTheSeededUserOnly()
        {
            var controller = new ControllerUser(new EFUserRepository());
            // A known name with a wrong password and an unknown name must both fail before the
            // right pair is tried.
            Assert.False(controller.login("Admin", "mala"));
            Assert.False(controller.login("Nadie", "123"));
            Assert.True(controller.login("Admin", "123"));
            // A successful login stores the user in the static Session, and the seeded Admin has
            // the SYSTEM type.
            Assert.Equal(UserType.SYSTEM, Session.getCurrentUser().UserType);
            // Session is static, so it is cleared here to keep this login from reaching other
            // tests.
            Session.destroy();
        }

        [Fact]
        public void UsersAreAddedUpdatedAndRemovedButSystemIsNeverListed()
        {
            var controller = new ControllerUser(new EFUserRepository());
            // The new user's UserId is appended to its name and email below, so repeated runs
            // against the same database do not trip the uniqueness checks.
            User user = controller.addUser();
            user.Name = "ana" + user.UserId;
            user.PersonalInformation.Email = user.Name + "@example.com";
            // ADMINISTRADOR rather than SYSTEM, because getUserExceptSystem would otherwise hide
            // this user and the Single below would find nothing.
            user.UserType = UserType.ADMINISTRADOR;
            // The profile form stores a new password as its salted hash before updating.
            user.Password = user.HashPassword("secreta");
            controller.update(user);

            var other = new ControllerUser(new EFUserRepository());
            // A separate controller with a new repository reads from the database, not from the
            // first controller's context.
            User stored = other.getUserExceptSystem().Single(u => u.UserId == user.UserId);
            Assert.Equal(UserType.ADMINISTRADOR, stored.UserType);
            Assert.Equal(user.Name + "@example.com", stored.PersonalInformation.Email);
            Assert.DoesNotContain(other.getUserExceptSystem(), u => u.UserType == UserType.SYSTEM);
            // Logging in with the plain text shows that login verifies the hash written by
            // HashPassword above.
            Assert.True(other.login(user.Name, "secreta"));
            Session.destroy();

            // UserId -1 matches no stored row but reuses a taken name and email, so both
            // validators must reject it.
            var clash = new User { UserId = -1, Name = "Admin", PersonalInformation = new PersonalInformation { Email = stored.PersonalInformation.Email } };
            Assert.False(other.isValidUsername(clash));
            Assert.False(other.isValidEmail(clash));
            // The stored user passes with its own name and email, so the checks must not count the
            // user's own row as a clash.
            Assert.True(other.isValidUsername(stored));
            Assert.True(other.isValidEmail(stored));

            other.removeUser(stored);
            // The removal is checked through yet another controller, so the first context's cache
            // cannot hide a row that is still there.
            Assert.DoesNotContain(new ControllerUser(new EFUserRepository()).getUserExceptSystem(), u => u.UserId == user.UserId);
        }

        [Fact]
        public void ProfileSavesTheCurrentUsersNewEmailAndPassword()
        {
            var controller = new ControllerUser(new EFUserRepository());
            User user = controller.addUser();
            user.Name = "perfil" + user.UserId;
            // A password stored before salted hashes, as its MD5.
            user.Password = user.GetPasswordInMD5("antes");
            controller.update(user);
            // Login still accepts a password kept as plain MD5, and it sets Session's current
            // user, which the profile step below edits.
            Assert.True(new ControllerUser(new EFUserRepository()).login(user.Name, "antes"));

            // The profile window edits the session's user through a new controller.
            var perfil = new ControllerUser(new EFUserRepository());
            // The profile edit works on the session's user object, not on the one returned by
            // addUser.
            User actual = Session.getCurrentUser();
            actual.PersonalInformation.Email = user.Name + "@example.com";
            Assert.True(perfil.isValidEmail(actual) && perfil.isValidUsername(actual));
            // The MD5 value is replaced by a salted hash, the same way the profile form stores a
            // new password.
            actual.Password = actual.HashPassword("despues");
            perfil.update(actual);
            // The session is cleared before the next login, so the user checked at 96 comes from
            // the database.
            Session.destroy();

            Assert.True(new ControllerUser(new EFUserRepository()).login(user.Name, "despues"));
            Assert.Equal(user.Name + "@example.com", Session.getCurrentUser().PersonalInformation.Email);
            Session.destroy();
        }

        [Fact]
        public void ConfigurationIsCreatedOnceAndUpdated()
        {
            var controller = new ControllerConfiguracion(new EFConfiguracionRepository());
            // The row starts with Produccion false. That is why the test sets it back to false at
            // the end.
            Assert.False(controller.Configuracion.Produccion);
            controller.Configuracion.Produccion = true;
            string carpeta = Datos.Carpeta();
            controller.Configuracion.CarpetaFactura = carpeta;
            controller.update();

            var again = new ControllerConfiguracion(new EFConfiguracionRepository());
            // An equal ConfiguracionId from a second controller shows that the existing row is
            // reused and no second configuration is created.
            Assert.Equal(controller.Configuracion.ConfiguracionId, again.Configuracion.ConfiguracionId);
            Assert.True(again.Configuracion.Produccion);
            Assert.Equal(carpeta, again.Configuracion.CarpetaFactura);
            again.Configuracion.Produccion = false;
            // This restores Produccion, so the first assertion holds on the next run.
            again.update();
        }

        [Fact]
        public void CompanyIsCreatedOnceAndEveryFieldPersists()
        {
            var controller = new ControllerConfiguracionEmpresa(new EFEmpresaCRRepository());
            Empresa empresa = controller.getEmpresa();
            // A second controller returns the same EmpresaId, so only one company row exists.
            Assert.Equal(empresa.EmpresaId, new ControllerConfiguracionEmpresa(new EFEmpresaCRRepository()).getEmpresa().EmpresaId);
            // The current name is kept here so it can be written back at the end.
            string nombre = empresa.Nombre;
            empresa.Nombre = "Empresa de Prueba";
            empresa.Tipo = "02";
            empresa.Numero = "3101123456";
            empresa.Provincia = 1;
            empresa.Canton = 2;
            empresa.NumTelefono = 22223333;
            empresa.RutaCertificado = "/tmp/certificado.p12";
            empresa.ApiUsuario = "cpj-3-101-123456@stag";
            controller.update(empresa);

            Empresa stored = new ControllerConfiguracionEmpresa(new EFEmpresaCRRepository()).getEmpresa();
            // The values are compared as ordered arrays, so the position of the first mismatch
            // identifies which field failed to persist.
            Assert.Equal(new object[] { "Empresa de Prueba", "02", "3101123456", 1, 2, 22223333, "/tmp/certificado.p12", "cpj-3-101-123456@stag" },
                new object[] { stored.Nombre, stored.Tipo, stored.Numero, stored.Provincia, stored.Canton, stored.NumTelefono, stored.RutaCertificado, stored.ApiUsuario });
            empresa.Nombre = nombre;
            controller.update(empresa);
        }

        [Fact]
        public void LogoIsSavedWhenNoneIsStoredAndChanged()
        {
            // ControllerImagen appends "resources\\logo.png" to the base directory, which xunit's
            // domain under Mono gives without its trailing separator: put the bundled logo there.
            string bundled = AppDomain.CurrentDomain.BaseDirectory + "resources";
            Directory.CreateDirectory(bundled);
            // Overwrite is true, so the copy does not throw when a previous run already left the
            // file there.
            File.Copy(Path.Combine(Directory.GetCurrentDirectory(), "resources", "logo.png"), Path.Combine(bundled, "logo.png"), true);
            var controller = new ControllerImagen(new EFImagenRepository());
            // With the bundled logo in place, the controller's image has content before anything
            // has been changed.
            Assert.NotNull(controller.Imagen.Source);
            string nuevo = Path.Combine(Path.GetTempPath(), "logo-" + Guid.NewGuid().ToString("N") + ".png");
            // Three arbitrary bytes. Only the byte-for-byte round trip is checked.
            File.WriteAllBytes(nuevo, new byte[] { 1, 2, 3 });
            controller.changeImage(nuevo);
            Assert.Equal(new byte[] { 1, 2, 3 }, new EFImagenRepository().getSystemImage().Source);
            // A missing file raises an IOException (FileNotFoundException derives from it), and
            // the next assertion shows the stored image is left as it was.
            Assert.ThrowsAny<IOException>(() => controller.changeImage(nuevo + ".no-existe"));
            Assert.Equal(new byte[] { 1, 2, 3 }, new EFImagenRepository().getSystemImage().Source);
            // The bundled logo is put back as the system image.
            controller.changeImage(Path.Combine(bundled, "logo.png"));
        }

        [Fact]
        public void HistoryListsEachTabAndRemoves()
        {
            var repository = new EFRegistroHistorialRepository();
            // Created a minute ago, so it counts as today and falls inside the range checked at
            // 182.
            var factura = new RegistroHistorial { TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA, Clave = "H-FACTURA-1", NombreEmpresaReceptor = "Cliente Historial", FechaCreacion = DateTime.Now.AddMinutes(-1) };
            // Subtracting today's day-of-month from today gives the last day of the previous
            // month. For example, day 15 minus 15 days lands on the prior month's final day.
            var nota = new RegistroHistorial { TipoDocumento = RegistroHistorial.TIPO_DOC_NOTACREDITO, Clave = "H-NOTA-1", FechaCreacion = DateTime.Today.AddDays(-DateTime.Today.Day) };
            var recepcion = new RegistroHistorial { TipoDocumento = RegistroHistorial.TIPO_RECEPCION, Clave = "H-RECEPCION-1", FechaCreacion = DateTime.Now.AddMinutes(-1) };
            repository.save(factura);
            repository.save(nota);
            repository.save(recepcion);

            // Only listing and removal are used here, so the other dependencies are passed as
            // null.
            var historial = new ControllerHistorial(new EFRegistroHistorialRepository(), null, null, null, null, null);
            var recepciones = new ControllerHistorialRecepcionDocumentos(new EFRegistroHistorialRepository(), null, null, null, null);
            // Other tests and runs leave records in the same table. Keeping only keys that start
            // with "H-" and sorting them makes the expectations independent of that data and of
            // query order. A null Clave is treated as empty.
            Func<System.Collections.Generic.IEnumerable<RegistroHistorial>, string[]> claves = l => l.Select(r => r.Clave).Where(c => (c ?? "").StartsWith("H-")).OrderBy(c => c).ToArray();

            // The reception record is also from today but does not appear, so the issued-document
            // history leaves receptions out.
            Assert.Equal(new[] { "H-FACTURA-1" }, claves(historial.getToday()));
            Assert.Equal(new[] { "H-NOTA-1" }, claves(historial.getPreviousMonth()));
            Assert.Equal(new[] { "H-FACTURA-1", "H-NOTA-1" }, claves(historial.getAll()));
            Assert.Equal(new[] { "H-FACTURA-1" }, claves(historial.getInvoices()));
            Assert.Equal(new[] { "H-NOTA-1" }, claves(historial.getCreditMemos()));
            // A partial receiver name is enough to match.
            Assert.Equal(new[] { "H-FACTURA-1" }, claves(historial.getHistorialBy("Cliente Hist")));
            Assert.Equal(new[] { "H-FACTURA-1", "H-NOTA-1" }, claves(historial.getHistorialBy(nota.FechaCreacion, DateTime.Now)));
            Assert.Equal(new[] { "H-RECEPCION-1" }, claves(recepciones.getAll()));
            // A reception created a minute ago falls in the current month.
            Assert.Equal(new[] { "H-RECEPCION-1" }, claves(recepciones.getCurrentMonth()));

            // remove reports true, and the record is gone from the next getAll.
            Assert.True(historial.remove(historial.getAll().Single(r => r.Clave == "H-FACTURA-1")));
            Assert.Equal(new[] { "H-NOTA-1" }, claves(historial.getAll()));
        }

        [Fact]
        public void LogIsWrittenOnlyWithACurrentUser()
        {
            var controller = new ControllerLog(new EFLogRepository());
            var factura = new FacturaElectronica { Clave = "LOG-CLAVE", NumeroConsecutivo = "00100001010000000001" };
            Session.destroy();
            controller.save(factura);
            Assert.DoesNotContain(controller.getLogs(), l => l.Description.Contains("LOG-CLAVE"));
            // A user with only UserId set is enough for the log entry to record that id.
            Session.init(new User { UserId = 7 });
            controller.save(factura);
            Session.destroy();
            // A fresh controller reads the entry back, and it carries the session user's id and
            // the document key.
            Assert.Contains(new ControllerLog(new EFLogRepository()).getLogs(), l => l.UserId == 7 && l.Description.Contains("LOG-CLAVE"));
        }
    }
}
