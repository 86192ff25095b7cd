/*
 * Settings row: production or test environment, an output folder per document type, the debit
 * template and an email display name.
 */
namespace Model.Entities
{
    public class Configuracion
    {
        public int ConfiguracionId { get; set; }
        public bool Produccion { get; set; }
        public string CarpetaFactura { get; set; }
        public string CarpetaNotaDeCredito { get; set; }
        public string CarpetaNotaDeDebito { get; set; }
        public string TemplateDebito { get; set; }
        public string NameEmail { get; set; }
    }
}
