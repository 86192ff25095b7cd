/*
 * Issues an electronic invoice as soon as the window loads and shows the outcome. The controller,
 * resolved from the Ninject kernel, submits the invoice; on success the dialog shows the stored
 * XML and a generated PDF in two web viewers and fills text boxes with the sent and received JSON,
 * the service's XML reply and the status. The caller must set Factura, Invoice, Path and
 * ArchivosAdjuntos before showing the window, and can read FacturadoConExito after it closes.
 */
using Ninject;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for DialogFacturaCR.xaml
    /// </summary>
    public partial class DialogFacturaCR : Window
    {
        private IKernel kernel;
        private ControllerFacturarCR controller;
        public DialogFacturaCR(IKernel kernel)
        {
            InitializeComponent();
            Loaded += DialogFacturaCR_Loaded;
            this.Closing += DialogFacturaCR_Closing;
            this.kernel = kernel;
            this.controller = kernel.Get<ControllerFacturarCR>();
        }

        private void DialogFacturaCR_Closing(object sender, CancelEventArgs e)
        {
            // Before the window closes, the PDF viewer is sent to a fixed web page, so it no
            // longer displays the generated document.
            this.pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
            this.pdfWebViewerFactura.Navigate("https://www.google.com.mx/?gfe_rd=cr&dcr=0&ei=5nqIWoeYLqfI8ge326jYBQ");
        }

        private void DialogFacturaCR_Loaded(object sender, RoutedEventArgs e)
        {
            // Result blocks the UI thread until the controller finishes. FacturadoConExito stays
            // false unless a history record comes back, and a failure shows the controller's log.
            var registroHistorial = controller.facturar(Factura, Invoice, ArchivosAdjuntos).Result;

            if (registroHistorial != null)
            {
                displayResult(registroHistorial);
                FacturadoConExito = true;
            }
            else
            {
                var err = controller.getLog();
                MessageBox.Show($"No se pudo realizar la transacción. Descripcion: {err}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void displayResult(Model.Entities.RegistroHistorial registro)
        {
            // Both paths start from Path. buildXml and buildPdf take them by ref and may replace
            // them, and each viewer navigates only when its build returns true.
            var xmlPath = this.Path;
            var pdfPath = this.Path;
            if (controller.buildXml(Factura, registro.FacturaXml, ref xmlPath))
            {
                xmlWebViewerFactura.Navigate(xmlPath);
            }

            // The last argument is true only when the invoice's template equals the debit template
            // in the controller's configuration.
            if (controller.buildPdf(Factura, ref pdfPath, false, registro.IsRechazado, Invoice.Template == controller.getConfiguracion().TemplateDebito))
            {
                pdfWebViewerFactura.Navigate(pdfPath);
            }

            this.txtJsonEnvio.Text = registro.JsonEnvio;
            this.txtJsonRespuesta.Text = registro.JsonRespuesta;
            this.xmlRespuesta.Text = registro.RespuestaXml ?? "Respuesta Web Service: Null.";
            this.txtEstatus.Text = $"Estado de la factura: {registro.EstadoFactura}. Estatus: {registro.EstatusFactura}";
        }

        public bool FacturadoConExito { get; set; }
        public Model.Entities.FacturaElectronica Factura { get; set; }
        public Model.Entities.Invoice Invoice { get; set; }
        public string Path { get; set; }
        public string ArchivosAdjuntos { get; set; }
    }
}
