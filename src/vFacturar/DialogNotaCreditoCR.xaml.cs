/*
 * Issues an electronic credit note as soon as the window loads, in the same way the invoice dialog
 * issues an invoice. The controller, resolved from the Ninject kernel, submits NotaCredito with
 * its CreditMemo; on success the stored XML and a generated PDF appear in two web viewers, and the
 * request, the response, the service's XML reply and the status fill text boxes. Path must be set
 * before the window is shown, and FacturadoConExito tells the caller whether a history record came
 * back.
 */
using Ninject;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for DialogNotaCreditoCR.xaml
    /// </summary>
    public partial class DialogNotaCreditoCR : Window
    {
        private IKernel kernel;
        private ControllerFacturarNotaCreditoCR controller;
        public DialogNotaCreditoCR(IKernel kernel)
        {
            InitializeComponent();
            Loaded += DialogNotaCreditoCR_Loaded;
            this.Closing += DialogNotaCreditoCR_Closing;
            this.kernel = kernel;
            this.controller = kernel.Get<ControllerFacturarNotaCreditoCR>();
        }

        private void DialogNotaCreditoCR_Closing(object sender, CancelEventArgs e)
        {
            // Before the window closes, the PDF viewer is sent to a fixed web page, so it no
            // longer displays the generated credit note.
            this.pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
            this.pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
        }

        /// <summary>
        /// NotaCredito and CreditMemo must be set before the window loads. Result blocks the UI
        /// thread until the controller finishes. FacturadoConExito is set only when a history
        /// record comes back, and a failure shows the controller's error log.
        /// </summary>
        private void DialogNotaCreditoCR_Loaded(object sender, RoutedEventArgs e)
        {
            var registroHistorial = controller.facturar(NotaCredito, CreditMemo).Result;

            if (registroHistorial != null)
            {
                displayResult(registroHistorial);
                FacturadoConExito = true;
            }
            else
            {
                MessageBox.Show("No se pudo realizar la transacción: " + controller.getLogErrores(), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        private void displayResult(Model.Entities.RegistroHistorial registro)
        {
            // Both paths start from Path. buildXml and buildPdf take them by ref and may replace
            // them, and each viewer navigates only when its build returns true.
            var xmlPath = this.Path;
            var pdfPath = this.Path;
            if (controller.buildXml(NotaCredito, registro.FacturaXml, ref xmlPath))
            {
                xmlWebViewerFactura.Navigate(xmlPath);
            }

            // Here the rejection flag is the third argument and the last argument is always false.
            // The invoice dialog's call instead has an extra false before the rejection flag and
            // ends with a debit-template check.
            if (controller.buildPdf(NotaCredito, ref pdfPath, registro.IsRechazado, false))
            {
                pdfWebViewerFactura.Navigate(pdfPath);
            }
            
            this.txtJsonEnvio.Text = registro.JsonEnvio;
            this.txtJsonRespuesta.Text = registro.JsonRespuesta;
            // A null web service reply is shown as a fixed message rather than as an empty box.
            this.xmlRespuesta.Text = registro.RespuestaXml ?? "Respuesta Web Service: Null.";
            this.txtEstatus.Text = $"Estado de la factura: {registro.EstadoFactura}. Estatus: {registro.EstatusFactura}";
        }

        public bool FacturadoConExito { get; set; }
        public Model.Entities.NotaCreditoElectronica NotaCredito { get; set; }
        public Model.Entities.CreditMemo CreditMemo { get; set; }

        public string Path { get; set; }
    }
}
