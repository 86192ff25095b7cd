/*
 * A QuickBooks credit memo: header, payment terms, currency and exchange rate, tax, and its lines.
 */
using System;
using System.Collections.Generic;

namespace Model.Entities
{
    /// <summary>
    /// A QuickBooks credit memo.
    /// </summary>
    public class CreditMemo
    {
        public string TxnID { get; set; }
        public DateTime TxnDate { get; set; }
        public string RefNumber { get; set; }
        public string CustomerRef { get; set; }
        public string Terminos { get; set; }
        public string TipoId { get; set; }
        public string MedioPago { get; set; }
        public string Moneda { get; set; }
        public string Memo { get; set; }
        public decimal Iva { get; set; }
        public decimal TipoCambio { get; set; }
        /// <summary>
        /// Starts as an empty list, so lines can be added or iterated without a null check.
        /// </summary>
        public List<InvoiceItem> Items { get; set; } = new List<InvoiceItem>();
    }
}
