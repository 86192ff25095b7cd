/*
 * Displays one receiver message, bound as DataContext, and sends it when the user clicks send. On
 * success it navigates, within the same navigation service, to the history detail page for the
 * returned record. On failure it shows the controller's error log. MensajeReceptor must be set
 * before the page loads, as NavigationProcesoRecepcionDocumento.init does.
 */
using Model.Entities;
using Ninject;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ViewDesktop.Controller;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Lógica de interacción para PageRecepcionDocumento.xaml
    /// </summary>
    public partial class PageRecepcionDocumento
    {
        private IKernel kernel;
        private ControllerRecepcionDocumentos controller;

        public PageRecepcionDocumento(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += PageRecepcionDocumento_Loaded;
        }

        private void PageRecepcionDocumento_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps the same controller if Loaded fires again, such as when the
            // page is navigated back to.
            if (controller == null)
                controller = this.kernel.Get<ControllerRecepcionDocumentos>();

            this.DataContext = this.MensajeReceptor;
        }

        public MensajeReceptor MensajeReceptor { get; set; }

        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                RegistroHistorial result = await controller.send(this.MensajeReceptor);

                // A null result means the send failed without throwing, so the reasons are read
                // from the controller's log instead.
                if (result == null)
                {
                    MessageBox.Show(String.Format("Error al recibir el documento.\n* Error(s): {0}",
                        controller.getLogErrores()),
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                {
                    PageDetailHistorial nextPage = this.kernel.Get<PageDetailHistorial>();
                    // Registro is set before Navigate so the detail page's Loaded handler can
                    // build its subject from it.
                    nextPage.Registro = result;
                    this.NavigationService.Navigate(nextPage);
                }
            }
            catch (Exception ex)
            {
                // This is an async void handler, so exceptions are caught here rather than
                // reaching the dispatcher. They are written to the console and shown to the user.
                Console.WriteLine(String.Format("Error: {0}", ex.ToString()));
                MessageBox.Show(String.Format("Error al enviar el documento: {0}", ex.Message),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }


        }
    }
}
