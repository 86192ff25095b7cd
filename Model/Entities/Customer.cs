namespace Model.Entities
{
    /// <summary>
    /// A QuickBooks customer. CorreoElectronico may hold several addresses (see MailsAndCC) and
    /// CustomerType carries the location as "text:PCCDD.rest".
    /// </summary>
    public class Customer
    {
        public string Nombre { get; set; }
        public string AccountNo { get; set; }
        public string OtrasSenas { get; set; }
        public string CorreoElectronico { get; set; }
        public string CustomerType { get; set; }
    }
}
