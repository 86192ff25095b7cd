/*
 * Hosts the invoice wizard. init resolves the issuer page from the kernel, hands it the invoice
 * view model and navigates to it. The wizard therefore starts only after init is called on the
 * constructed window.
 */
using System.Windows;
using System.Windows.Navigation;
using Model.Entities;
using Ninject;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for NavigationProcesoFacturaCR.xaml
    /// </summary>
    public partial class NavigationProcesoFacturaCR : NavigationWindow
    {
        IKernel kernel;
        public NavigationProcesoFacturaCR(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            
            
        }

        public void init(viewModel.FacturaElectronicaViewModel facturaVM)
        {
            // The page must receive the view model before it loads, so init runs on it before
            // Navigate.
            PageDatosEmisor page = kernel.Get<PageDatosEmisor>();
            page.init(facturaVM);
            Navigate(page);
        }
    }
}
