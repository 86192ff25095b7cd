/*
 * First step of the invoice wizard. On Loaded it binds the invoice entity, and on Continuar it
 * validates the issuer and then the receiver. When both pass, it moves to the service-details page
 * with the same view model. init must run before the page loads, since Loaded reads the stored
 * view model without a null check.
 */
using Model.Entities;
using Ninject;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Model.Extensions;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for PageDatosEmisor.xaml
    /// </summary>
    public partial class PageDatosEmisor : Page
    {
        IKernel kernel;
        viewModel.FacturaElectronicaViewModel facturaVM;
        public PageDatosEmisor(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += PageDatosEmisor_Loaded;
        }

        public void init(viewModel.FacturaElectronicaViewModel facturaVM) {
            this.facturaVM = facturaVM;
        }

        void PageDatosEmisor_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding source is the invoice entity, not the view model, so the page's XAML
            // bindings point straight at invoice fields.
            DataContext = facturaVM.FacturaElectronica;
        }

        private void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            FacturaElectronica facturaElectronica = facturaVM.FacturaElectronica;
            String mensaje = "";
            // The issuer is checked before the receiver, and both add their errors to the same
            // message. A missing Receptor fails the check with its own message.
            if (facturaElectronica != null &&
                facturaElectronica.Emisor?.IsValid(ref mensaje) == true &&
                facturaElectronica.Receptor?.IsValid(ref mensaje) == true)
            {
                PageDetallesServicio page = kernel.Get<PageDetallesServicio>();
                page.init(facturaVM);
                NavigationService.Navigate(page);
            }
            else
            {
                // When the issuer fails, the && stops and the receiver is never checked. The shown
                // errors are then the issuer's, plus this line if the receiver is absent.
                if (facturaElectronica?.Receptor == null)
                    mensaje += "\n- Los datos del receptor son requeridos.";
                // mensaje has collected the errors appended by the IsValid calls, and the format
                // places them after the fixed prefix.
                MessageBox.Show(String.Format("Resuelva los siguientes errores para continuar: {0}", mensaje), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }        
    }
}
