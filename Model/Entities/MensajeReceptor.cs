using System;

namespace Model.Entities
{
    /// <summary>
    /// The receiver's answer to a supplier's document. Mensaje: 1 Aceptado, 2 Aceptado
    /// Parcialmente, 3 Rechazado.
    /// </summary>
    public class MensajeReceptor
    {
        public string TipoDocumento { get; set; }
        public string Clave { get; set; }
        public string NumeroConsecutivoEmisor { get; set; }
        public string NombreEmisor { get; set; }
        public string CedulaEmisor { get; set; }
        public string TipoIdentificacionEmisor { get; set; }
        public string CedulaReceptor { get; set; }
        public string NombreReceptor { get; set; }
        public string CorreoElectronicoReceptor { get; set; }
        /// <summary>
        /// The receiver's own number for this answer, separate from the issuer's.
        /// </summary>
        public string NumeroConsecutivoReceptor { get; set; }
        /// <summary>
        /// Only 1, 2 and 3 are meaningful; the int does not stop other values.
        /// </summary>
        public int Mensaje { get; set; }
        public DateTime FechaEmision { get; set; }
        public decimal MontoTotalImpuestos { get; set; }
        public decimal Total { get; set; }
    }
}
