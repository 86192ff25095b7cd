/*
 * The issuing company's record: what fills the issuer section of each electronic document, the
 * signing certificate with its PIN, the API credentials and a separate consecutive counter per
 * document and answer type.
 */
namespace Model.Entities
{
    /// <summary>
    /// The issuing company: identification, location, contact, the .p12 certificate and the API
    /// credentials, and the consecutive sequence of each document type.
    /// </summary>
    public class Empresa
    {
        public int EmpresaId { get; set; }
        public string Nombre { get; set; }
        public string Rfc { get; set; }
        public string Tipo { get; set; }
        public string Numero { get; set; }
        /// <summary>
        /// The document classes hold location codes as byte, so only values up to 255 fit there.
        /// </summary>
        public int Provincia { get; set; }
        public int Canton { get; set; }
        public int Distrito { get; set; }
        public int Barrio { get; set; }
        public string OtrasSenas { get; set; }
        public int CodigoPais { get; set; }
        /// <summary>
        /// The document classes leave Telefono out when its number is 0.
        /// </summary>
        public int NumTelefono { get; set; }
        public string CorreoElectronico { get; set; }
        public string RutaCertificado { get; set; }
        public string PinCertificado { get; set; }
        public string ApiUsuario { get; set; }
        public string ApiClave { get; set; }
        /// <summary>
        /// Six independent counters: three document types and three answer kinds, the latter
        /// matching MensajeReceptor's Mensaje values 1 to 3.
        /// </summary>
        public long ConsecutivoFactura { get; set; }
        public long ConsecutivoNotaDebito { get; set; }
        public long ConsecutivoNotaCredito { get; set; }
        public long ConsecutivoAceptado { get; set; }
        public long ConsecutivoAceptadoParcial { get; set; }
        public long ConsecutivoRechazado { get; set; }
    }
}
