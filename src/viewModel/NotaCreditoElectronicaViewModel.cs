/*
 * Pairs an electronic credit note with the CreditMemo it comes from.
 */
using Model.Entities;

namespace ViewDesktop.viewModel
{
    public class NotaCreditoElectronicaViewModel
    {
        public NotaCreditoElectronica NotaCreditoElectronica { get; set; }
        public CreditMemo CreditMemo { get; set; }

    }
}
