/*
 * Shows a credit note as XML and PDF before it is issued. The owner sets NotaCredito and Path and
 * then shows the window. On Loaded, a credit-note controller from the Ninject kernel writes both
 * files under Path. Each viewer navigates only when its build call returns true. Both calls take
 * the path by ref, so each may replace it with the file it produced.
 */
using Model.Entities;
using Ninject;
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
    /// Interaction logic for DialogPreviewNotaCreditoCR.xaml
    /// </summary>
    public partial class DialogPreviewNotaCreditoCR : Window
    {
        /// <summary>
        /// Null until Loaded runs, because it is resolved there and not in the constructor.
        /// </summary>
        ControllerFacturarNotaCreditoCR controller;
        IKernel kernel;
        public DialogPreviewNotaCreditoCR(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += DialogPreviewNotaCreditoCR_Loaded;
            this.Closing += DialogPreviewNotaCreditoCR_Closing;
        }

        private void DialogPreviewNotaCreditoCR_Loaded(object sender, RoutedEventArgs e)
        {
            controller = kernel.Get<ControllerFacturarNotaCreditoCR>();
            // Separate copies keep the XML build's ref update from changing the PDF build's
            // starting folder, and leave the Path property as set by the caller.
            String xmlPath = Path;
            String pdfPath = Path;
            if (controller.buildXml(NotaCredito.NotaCreditoElectronica, NotaCredito.CreditMemo, ref xmlPath, true))
            {
                xmlWebViewerFactura.Navigate(xmlPath);
            }

            if (controller.buildPdf(NotaCredito.NotaCreditoElectronica, ref pdfPath, false, true))
            {
                pdfWebViewerFactura.Navigate(pdfPath);
            }
        }

        private void DialogPreviewNotaCreditoCR_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
            pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
        }

        /// <summary>
        /// Must be set before the window loads, because Loaded dereferences it directly.
        /// </summary>
        public NotaCreditoElectronicaViewModel NotaCredito { get; set; }
        public String Path { get; set; }
    }
}
