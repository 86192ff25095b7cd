using System;
using System.Collections.Generic;

namespace Model.Entities
{
    /// <summary>
    /// A QuickBooks invoice (or debit note, when it is on the configured debit template).
    /// </summary>
    public class Invoice
    {
        public string TxnID { get; set; }
        public DateTime TxnDate { get; set; }
        public string RefNumber { get; set; }
        public string CustomerRef { get; set; }
        /// <summary>
        /// Equal to Configuracion.TemplateDebito when the invoice is a debit note.
        /// </summary>
        public string Template { get; set; }
        public string Terminos { get; set; }
        public string TipoId { get; set; }
        public string MedioPago { get; set; }
        /// <summary>
        /// Starts empty, so lines can be added without creating it.
        /// </summary>
        public List<InvoiceItem> Items { get; set; } = new List<InvoiceItem>();
        public string Moneda { get; set; }
        public decimal TipoCambio { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// These text fields match FacturaElectronicaOtros, which is not written to the XML.
        /// </summary>
        public string NoProveedor { get; set; }
        public string OrdenCompra { get; set; }
        public string ShipMethod { get; set; }
        public string NoRecibo { get; set; }
        public string FechaRecepcion { get; set; }
        public string FechaOrdenCompra { get; set; }
    }
}
