/*
 * First step of the credit-note wizard. On Loaded it binds the credit-note entity, and it opens a
 * modal dialog for the reference information. Continuar validates only the issuer and then moves
 * to the details page with the same view model. init must run before Loaded, which reads the
 * stored view model.
 */
using Model.Entities;
using Ninject;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Model.Extensions;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for PageDatosEmisorNotaCredito.xaml
    /// </summary>
    public partial class PageDatosEmisorNotaCredito : Page
    {
        IKernel kernel;
        viewModel.NotaCreditoElectronicaViewModel notaCreditoVM;
        public PageDatosEmisorNotaCredito(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += PageDatosEmisorNotaCredito_Loaded;
        }

        public void init(viewModel.NotaCreditoElectronicaViewModel notaCreditoVM)
        {
            this.notaCreditoVM = notaCreditoVM;
           
        }

        void PageDatosEmisorNotaCredito_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = notaCreditoVM.NotaCreditoElectronica;

        }

        private void btnInformacionReferencia_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the note's reference-information object itself. It dereferences
            // NotaCreditoElectronica, so a null note throws here.
            DialogInformacionReferencia dialog = new DialogInformacionReferencia(notaCreditoVM.NotaCreditoElectronica.InformacionReferencia);
            // Setting Owner ties the modal dialog to the wizard window that hosts this page.
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();
        }

        private void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            NotaCreditoElectronica notaCreditoElectronica = notaCreditoVM.NotaCreditoElectronica;
            // Unlike the invoice page, the receiver is not checked here. This IsValid overload
            // returns no error text, so the user sees only a generic message.
            if (notaCreditoElectronica?.Emisor?.IsValid() == true)
            {
                PageDetallesServicioNotaCredito page = kernel.Get<PageDetallesServicioNotaCredito>();
                page.init(notaCreditoVM);
                NavigationService.Navigate(page);
            }
            else
            {
                MessageBox.Show("Rellene los campos obligatorios para continuar.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }       
    }
}
