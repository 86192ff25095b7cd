/*
 * One row of the history of issued documents and answers, with the XML and JSON sent, the
 * authority's answer and the data a PDF reprint needs.
 */
using System;

namespace Model.Entities
{
    /// <summary>
    /// One issued document (invoice, debit or credit note) or one answer to a supplier's document
    /// (TIPO_RECEPCION), with its XML, the authority's answer and what the PDF reprint needs.
    /// </summary>
    public class RegistroHistorial
    {
        /// <summary>
        /// TipoDocumento values; the accented text is part of each value, so a row only matches a
        /// constant with the exact same characters.
        /// </summary>
        public const string TIPO_DOC_FACTURA = "Factura Electrónica";
        public const string TIPO_DOC_NOTACREDITO = "Nota de Crédito Electrónica";
        public const string TIPO_RECEPCION = "Recepción de Documento";

        public int RegistroHistorialId { get; set; }
        public string TxnID { get; set; }
        public string TipoDocumento { get; set; }
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
        public string CedulaEmisor { get; set; }
        public string NombreEmpresaEmisor { get; set; }
        public string NombreEmpresaReceptor { get; set; }
        public string CustomerRef { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// The XML sent, while RespuestaXml holds the authority's answer; JsonEnvio and
        /// JsonRespuesta hold the request and response JSON.
        /// </summary>
        public string FacturaXml { get; set; }
        public string RespuestaXml { get; set; }
        public string JsonEnvio { get; set; }
        public string JsonRespuesta { get; set; }
        public string EstadoFactura { get; set; }
        public string EstatusFactura { get; set; }
        public bool IsRechazado { get; set; }
        /// <summary>
        /// No default, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime FechaCreacion { get; set; }
        public string ArchivosAdjuntos { get; set; }
        public string OtrasSenas { get; set; }
        public string Memo { get; set; }
        public string MedioPago { get; set; }
        public string Terminos { get; set; }
        public string PlazoCredito { get; set; }
    }
}
