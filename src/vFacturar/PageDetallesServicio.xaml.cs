/*
 * Last step of the invoice wizard. The user attaches files, previews, or issues the invoice.
 * Issuing checks the signing key first and then validates the view model. It then picks a folder
 * from configuration, or asks for one when none is configured, and runs the issuing dialog. A
 * successful issue closes the wizard with DialogResult true. Preview always asks for a folder and
 * shows the XML and PDF preview window.
 */
using Model.Abstract;
using Model.Entities;
using Model.Extensions;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Shapes;
using ViewDesktop.Controller;
using ViewDesktop.viewModel;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for PageDetallesServicio.xaml
    /// </summary>
    public partial class PageDetallesServicio : Page
    {
        /// <summary>
        /// Set through init by the previous page and read by every handler here.
        /// </summary>
        FacturaElectronicaViewModel facturaVM;
        IConfiguracionRepository configRepository;
        IKernel kernel;

        public PageDetallesServicio(IKernel kernel, IConfiguracionRepository configRepository)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.configRepository = configRepository;
            this.Loaded += PageDetallesServicio_Loaded;
        }

        void PageDetallesServicio_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = facturaVM.FacturaElectronica;
        }

        public void init(viewModel.FacturaElectronicaViewModel facturaVM)
        {
            this.facturaVM = facturaVM;
        }

        private void btnAdjuntos_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Todos los archivos (*.*)|*.*";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                // Joins the paths with ';': for C:\a.pdf and C:\b.xml the loop builds
                // "C:\a.pdf;C:\b.xml;", and TrimEnd drops the last ';'.
                List<String> files = dialog.FileNames.ToList();
                String archivosAdjuntos = "";
                files.ForEach(f => archivosAdjuntos += String.Format("{0}{1}", f, ";"));
                // Each selection replaces earlier attachments instead of adding to them.
                // Cancelling leaves the current value unchanged.
                facturaVM.ArchivosAdjuntos = archivosAdjuntos.TrimEnd(';');
                System.Windows.MessageBox.Show("Archivos agregados con exito.", "Fenix", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnFacturar_Click(object sender, RoutedEventArgs e)
        {
            String msg="";
            ControllerFacturarCR controller = kernel.Get<ControllerFacturarCR>();
            // The key check comes first, so validation errors are shown only once the key is
            // available.
            if(!controller.existLlaveCriptografica() )
            {
                System.Windows.MessageBox.Show("La ruta de la llave criptografica, no esta disponible.", "Fenix", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (facturaVM.isValid(ref msg))
            {
                // Empty means no folder was configured and the user cancelled the folder browser.
                String path = getPath();
                if (String.IsNullOrEmpty(path))
                {
                    System.Windows.MessageBox.Show("No se selecciono una carpeta válida.", "Galteto", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    DialogFacturaCR dialog = kernel.Get<DialogFacturaCR>();
                    dialog.Path = path;
                    // The issuing dialog receives the entity, the Invoice and the attachment
                    // string separately, not the whole view model.
                    dialog.Factura = facturaVM.FacturaElectronica;
                    dialog.Invoice = facturaVM.Invoice;
                    dialog.ArchivosAdjuntos = facturaVM.ArchivosAdjuntos;
                    dialog.Owner = Window.GetWindow(this);
                    dialog.ShowDialog();

                    // Read after the modal dialog returns.
                    if (dialog.FacturadoConExito)
                    {
                        Window window = Window.GetWindow(this);
                        // Setting DialogResult closes the wizard window and reports success to
                        // whoever opened it. This works only if that window was shown with
                        // ShowDialog.
                        window.DialogResult = true;
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show(msg, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private String getPath()
        {
            Configuracion configuracion = configRepository.getConfiguracion();
            // A debit note uses its own configured folder. Any other invoice uses the invoice
            // folder.
            String path = facturaVM.IsNotaDeDebito ? configuracion.CarpetaNotaDeDebito : configuracion.CarpetaFactura;
            if (String.IsNullOrEmpty(path))
            {
                // The user is prompted only when the chosen setting is empty. If they cancel, path
                // stays empty and the caller warns.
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
            // Preview ignores the configured folders and always asks where to write the files.
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DialogPreviewFacturaCR dialog = kernel.Get<DialogPreviewFacturaCR>();
                dialog.Path = folderBrowserDialog.SelectedPath;
                // The preview window takes the whole view model, because it reads IsNotaDeDebito
                // and Invoice from it.
                dialog.Factura = facturaVM;
                dialog.Owner = Window.GetWindow(this);
                dialog.ShowDialog();
            }
        }
    }
}
