using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Model.Concrete;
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
        public const string Buzon = "/tmp/facturacion-tests/mail";

        /// <summary>
        /// The messages written since the given time, as text.
        /// </summary>
        public static string[] mensajesDesde(DateTime desde)
        {
            return Directory.GetFiles(Buzon, "*.eml").Where(f => File.GetLastWriteTime(f) >= desde).Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void UserPasswordIsMailedAndStored()
        {
            var controller = new ControllerUser(new EFUserRepository());
            User user = controller.addUser();
            user.Name = "correo" + user.UserId;
            user.PersonalInformation.Email = "";
            Assert.False(controller.sendMail(user));
            Assert.Null(user.Password);

            user.PersonalInformation.Email = user.Name + "@example.com";
            DateTime desde = DateTime.Now.AddSeconds(-1);
            Assert.True(controller.sendMail(user));
            string mensaje = mensajesDesde(desde).Single(m => m.Contains(user.Name + "@example.com"));
            string cuerpo = Encoding.UTF8.GetString(Convert.FromBase64String(Regex.Split(mensaje, @"\r?\n\r?\n", RegexOptions.None)[1]));
            string password = Regex.Match(cuerpo, @"Contraseña: ([0-9a-f-]{36})").Groups[1].Value;
            Assert.True(new ControllerUser(new EFUserRepository()).login(user.Name, password));
            Session.destroy();
        }
    }
}
