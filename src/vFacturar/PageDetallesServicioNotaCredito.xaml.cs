/*
 * Last step of the credit-note wizard. Issuing resolves a folder from the credit-note setting, or
 * asks for one when it is empty, and runs the issuing dialog. Success closes the wizard. Preview
 * always asks for a folder and opens the XML and PDF preview window with the whole view model.
 */
using Model.Abstract;
using Model.Entities;
using Model.Extensions;
using Ninject;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Shapes;
using ViewDesktop.Controller;
using ViewDesktop.viewModel;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for PageDetallesServicioNotaCredito.xaml
    /// </summary>
    public partial class PageDetallesServicioNotaCredito : Page
    {
        NotaCreditoElectronicaViewModel notaCreditoVM;
        IKernel kernel;
        IConfiguracionRepository configRepository;
        public PageDetallesServicioNotaCredito(IKernel kernel, IConfiguracionRepository configRepository)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.configRepository = configRepository;
            this.Loaded += PageDetallesServicioNotaCredito_Loaded;
        }

        void PageDetallesServicioNotaCredito_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = notaCreditoVM.NotaCreditoElectronica;
        }

        public void init(viewModel.NotaCreditoElectronicaViewModel notaCreditoVM)
        {
            this.notaCreditoVM = notaCreditoVM;
        }

        /// <summary>
        /// Unlike the invoice page, this path never checks for the signing key and never validates
        /// the view model before issuing. A successful issue closes the wizard with DialogResult
        /// true.
        /// </summary>
        private void btnFacturar_Click(object sender, RoutedEventArgs e)
        {
            // Empty means no folder was configured and the folder browser was cancelled, so no
            // dialog opens.
            String path = getPath();
            if (String.IsNullOrEmpty(path))
            {
                System.Windows.MessageBox.Show("No se selecciono una carpeta válida.", "Galteto", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                DialogNotaCreditoCR dialog = kernel.Get<DialogNotaCreditoCR>();
                dialog.Path = path;
                // The issuing dialog receives the entity and CreditMemo separately, not the view
                // model.
                dialog.NotaCredito = notaCreditoVM.NotaCreditoElectronica;
                dialog.CreditMemo = notaCreditoVM.CreditMemo;
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();

                // Checked after the modal dialog returns. Setting DialogResult then closes the
                // wizard, which requires that it was shown with ShowDialog.
                if (dialog.FacturadoConExito)
                {
                    Window window = Window.GetWindow(this);
                    window.DialogResult = true;
                }
            }
        }

        private String getPath()
        {
            Configuracion configuracion = configRepository.getConfiguracion();
            // Only the credit-note folder is used here; there is no debit-note branch as on the
            // invoice page.
            String path = configuracion.CarpetaNotaDeCredito;
            if (String.IsNullOrEmpty(path))
            {
                // The prompt appears only when the setting is empty. If the user cancels, path
                // keeps its empty value.
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    path = folderBrowserDialog.SelectedPath;
                }
            }
            return path;
        }
        
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // The configured folder is not consulted, and the user always picks where preview
            // files go.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DialogPreviewNotaCreditoCR dialog = kernel.Get<DialogPreviewNotaCreditoCR>();
                dialog.Path = folderBrowserDialog.SelectedPath;
                // The whole view model is passed, because the preview reads both
                // NotaCreditoElectronica and CreditMemo from it.
                dialog.NotaCredito = notaCreditoVM;
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
            }
        }
    }
}
