/*
 * Pairs an electronic invoice with the company that issued it; both are set through the
 * constructor.
 */
using Model.Entities;

namespace ViewDesktop.viewModel
{
    public class FacturaHistorial
    {
        public FacturaHistorial(FacturaElectronica factura, Empresa empresa)
        {
            Factura = factura;
            Empresa = empresa;
        }

        public FacturaElectronica Factura { get; set; }
        public Empresa Empresa { get; set; }
    }
}
