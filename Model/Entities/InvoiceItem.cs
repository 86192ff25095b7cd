namespace Model.Entities
{
    /// <summary>
    /// A line of a QuickBooks invoice or credit memo; discount lines carry a negative amount.
    /// </summary>
    public class InvoiceItem
    {
        public string Concepto { get; set; }
        public string Unidad { get; set; }
        public decimal Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal Importe { get; set; }
        public string SalesTaxCode { get; set; }
        public bool IsDescuento { get; set; }

        public bool isItemDescuento()
        {
            return IsDescuento;
        }
    }
}
