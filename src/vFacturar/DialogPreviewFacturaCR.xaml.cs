/*
 * Shows an invoice as XML and PDF before it is issued. The owner sets Factura and Path and then
 * shows the window. On Loaded, a controller resolved from the Ninject kernel writes both files
 * under Path. Each viewer opens its file only when its build call returns true. Both build calls
 * take the path by ref, so each can replace it with the location of the file it wrote.
 */
using Model.Entities;
using Ninject;
using Model.Extensions;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ViewDesktop.Controller;
using ViewDesktop.viewModel;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for DialogPreviewFacturaCR.xaml
    /// </summary>
    public partial class DialogPreviewFacturaCR : Window
    {
        /// <summary>
        /// Resolved on Loaded rather than in the constructor, so it is null until the window has
        /// loaded.
        /// </summary>
        ControllerFacturarCR controller;
        IKernel kernel;
        public DialogPreviewFacturaCR(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += DialogPreviewFacturaCR_Loaded;
            this.Closing += DialogPreviewFacturaCR_Closing;
        }

        private void DialogPreviewFacturaCR_Loaded(object sender, RoutedEventArgs e)
        {
            controller = kernel.Get<ControllerFacturarCR>();
            // Two separate copies of Path go in by ref, so the XML build cannot change where the
            // PDF build starts, and the Path property itself stays unchanged.
            String xmlPath = Path;
            String pdfPath = Path;
            if (controller.buildXml(Factura.FacturaElectronica, Factura.Invoice, ref xmlPath, false))
            {
                xmlWebViewerFactura.Navigate(xmlPath);
            }

            if (controller.buildPdf(Factura.FacturaElectronica, ref pdfPath, true, false, Factura.IsNotaDeDebito))
            {
                pdfWebViewerFactura.Navigate(pdfPath);
            }
        }

        private void DialogPreviewFacturaCR_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
            pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
        }

        /// <summary>
        /// Must be set before the window loads, because Loaded reads it without a null check.
        /// </summary>
        public FacturaElectronicaViewModel Factura { get; set; }
        public String Path { get; set; }
    }
}
