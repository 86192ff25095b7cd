/*
 * Validates the issuer and receiver sections of an electronic document, appending one Spanish line
 * per failure to a caller-owned mensaje. The three public overloads share private checks: both
 * issuer kinds go through validarEmisor, while the receiver is checked only for name and
 * identification. Every check runs even after one fails, so a single pass lists all problems.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Model.Entities;

namespace Model.Extensions
{
    /// <summary>
    /// The checks of the wizard pages: what the 4.2 schema requires of the issuer and the receiver
    /// is present and well formed. Each failure adds its line to mensaje.
    /// </summary>
    public static class EmisorReceptorExtensions
    {
        public static bool IsValid(this FacturaElectronicaEmisor emisor, ref string mensaje)
        {
            // Missing Identificacion or Ubicacion turns into null or 0 here, which fails the
            // matching check instead of throwing.
            return validarEmisor(emisor.Nombre, emisor.Identificacion?.Tipo, emisor.Identificacion?.Numero, emisor.Ubicacion?.Provincia ?? 0,
                emisor.Ubicacion?.Canton ?? 0, emisor.Ubicacion?.Distrito ?? 0, emisor.Ubicacion?.OtrasSenas, emisor.CorreoElectronico, ref mensaje);
        }

        public static bool IsValid(this FacturaElectronicaReceptor receptor, ref string mensaje)
        {
            bool valido = validarNombre(receptor.Nombre, "receptor", ref mensaje);
            // The call sits left of && so it runs even when the name failed; swapping the operands
            // would skip it and its message.
            return validarIdentificacion(receptor.Identificacion?.Tipo, receptor.Identificacion?.Numero, "receptor", ref mensaje) && valido;
        }

        public static bool IsValid(this NotaCreditoElectronicaEmisor emisor)
        {
            // Messages are built and discarded; only the result leaves.
            string mensaje = "";
            return validarEmisor(emisor.Nombre, emisor.Identificacion?.Tipo, emisor.Identificacion?.Numero, emisor.Ubicacion?.Provincia ?? 0,
                emisor.Ubicacion?.Canton ?? 0, emisor.Ubicacion?.Distrito ?? 0, emisor.Ubicacion?.OtrasSenas, emisor.CorreoElectronico, ref mensaje);
        }

        private static bool validarEmisor(string nombre, string tipo, string numero, int provincia, int canton, int distrito, string otrasSenas, string correo, ref string mensaje)
        {
            bool valido = validarNombre(nombre, "emisor", ref mensaje);
            valido = validarIdentificacion(tipo, numero, "emisor", ref mensaje) && valido;
            // Provincia must be 1 to 7; canton and distrito only need to be above zero.
            if (provincia < 1 || provincia > 7 || canton < 1 || distrito < 1)
            {
                mensaje += "\n- La provincia, el cantón y el distrito del emisor son requeridos.";
                valido = false;
            }
            if (string.IsNullOrWhiteSpace(otrasSenas) || otrasSenas.Length > 160)
            {
                mensaje += "\n- Las otras señas del emisor son requeridas (máximo 160 caracteres).";
                valido = false;
            }
            if (correo == null || !Regex.IsMatch(correo, @"^\s*\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*\s*$"))
            {
                mensaje += "\n- El correo electrónico del emisor no es válido.";
                valido = false;
            }
            return valido;
        }

        private static bool validarNombre(string nombre, string parte, ref string mensaje)
        {
            if (string.IsNullOrWhiteSpace(nombre) || nombre.Length > 80)
            {
                mensaje += $"\n- El nombre del {parte} es requerido (máximo 80 caracteres).";
                return false;
            }
            return true;
        }

        // 01 física 9 dígitos, 02 jurídica 10, 03 DIMEX 11 o 12, 04 NITE 10.
        private static bool validarIdentificacion(string tipo, string numero, string parte, ref string mensaje)
        {
            // Any non-digit makes largo 0, which no type accepts: "1-2345-678" fails as 01 while
            // "112345678" passes; null or empty also gives 0.
            int largo = (numero ?? "").All(char.IsDigit) ? (numero ?? "").Length : 0;
            // Tipo 03 is the only one with two lengths: 11 or 12 digits.
            bool valido = (tipo == "01" && largo == 9) || (tipo == "02" && largo == 10) || (tipo == "03" && (largo == 11 || largo == 12)) || (tipo == "04" && largo == 10);
            if (!valido)
            {
                mensaje += $"\n- La identificación del {parte} no es válida (tipo 01 a 04 y su número).";
            }
            return valido;
        }
    }
}
