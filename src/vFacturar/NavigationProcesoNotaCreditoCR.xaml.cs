/*
 * Hosts the credit-note wizard. init resolves the issuer page from the kernel, passes it the
 * credit-note view model and navigates there. The wizard begins only once init is called after
 * construction.
 */
using System.Windows;
using System.Windows.Navigation;
using Model.Entities;
using Ninject;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for NavigationProcesoNotaCreditoCR.xaml
    /// </summary>
    public partial class NavigationProcesoNotaCreditoCR : NavigationWindow
    {
        IKernel kernel;
        public NavigationProcesoNotaCreditoCR(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
        }

        public void init(viewModel.NotaCreditoElectronicaViewModel notaCreditoVM)
        {
            // Handing over the view model before Navigate matters, because the page's Loaded
            // handler reads it.
            PageDatosEmisorNotaCredito page = kernel.Get<PageDatosEmisorNotaCredito>();
            page.init(notaCreditoVM);
            Navigate(page);
        }
    }
}
