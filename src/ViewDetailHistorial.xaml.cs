/*
 * A detail window for one history record that fills in a mail subject, recipients and attachments,
 * and lets the user save the record's XML and PDF, mail them, or query its status. Callers set
 * Registro and IsRecepcion after construction. They are read only once the window has loaded, when
 * the controller is resolved. The status query runs on a pool thread and reports back on the UI
 * thread.
 */
using Microsoft.Win32;
using Model.Entities;
using Ninject;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ViewDesktop.Controller;
using ViewDesktop.Shared;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for ViewDetailHistorial.xaml
    /// </summary>
    public partial class ViewDetailHistorial : Window
    {
        ControllerHistorial controller;
        private IKernel kernel;
        public RegistroHistorial Registro { get; set; }
        public bool IsRecepcion { get; set; }

        public ViewDetailHistorial(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += ViewDetailHistorial_Loaded;
        }

        private void ViewDetailHistorial_Loaded(object sender, RoutedEventArgs e)
        {
            this.controller = kernel.Get<ControllerHistorial>();
            setSubject();
        }

        private void setSubject()
        {
            Customer customer = this.controller.getCustomer(Registro?.CustomerRef ?? "");
            string datoI18N;
            // IsRecepcion only chooses the role word in the subject, Proveedor or Emisor.
            if (IsRecepcion)
                datoI18N = "Proveedor";
            else
                datoI18N = "Emisor";

            // For example, a Factura numbered 15 from Comercial Sur gives "Factura N° 15 del
            // Emisor: Comercial Sur." when IsRecepcion is false.
            txtSubject.Text = $"{Registro.TipoDocumento} N° {Registro.NumeroConsecutivo} del {datoI18N}: {Registro.NombreEmpresaEmisor}.";
            // The customer's mail field feeds both boxes through the two MailsAndCC helpers;
            // sendMail later reads the boxes, not the customer.
            txtAddress.Text = Model.Concrete.MailsAndCC.FirstMail(customer?.CorreoElectronico ?? "");
            txtCC.Text = Model.Concrete.MailsAndCC.SecondsMail(customer?.CorreoElectronico ?? "");
            txtAA.Text = this.Registro.ArchivosAdjuntos;
        }

        private void saveAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    bool result = this.controller.saveXml(Registro.FacturaXml, dialog.FileName);
                    // The && short-circuits, so savePdf is skipped when saveXml reports failure;
                    // the message shown depends on these two results only, not on the response
                    // XML.
                    result = result && this.controller.savePdf(Registro, Registro.FacturaXml, dialog.FileName);
                    // The response XML goes to the chosen name with "Respuesta" appended, so
                    // choosing f1 gives f1Respuesta.
                    this.controller.saveXml(Registro.RespuestaXml, dialog.FileName + "Respuesta");
                    string message = result ? "Archivos guardados con éxito." : "Error al guardar archivos";
                    MessageBox.Show(message, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.ToString()}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void sendMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    // The dialog only picks a folder and base name, and any typed extension is
                    // dropped: choosing out\f1.xml yields out\f1.pdf, out\f1.xml and
                    // out\Respuesta-f1.xml as the paths handed to sendMail.
                    string filename = Path.GetFileNameWithoutExtension(dialog.FileName);
                    string filePath = Path.GetDirectoryName(dialog.FileName);
                    string filePdf = Path.Combine(filePath, $"{filename}.pdf");
                    string fileXml = Path.Combine(filePath, $"{filename}.xml");
                    string fileXmlResp = Path.Combine(filePath, $"Respuesta-{filename}.xml");

                    // Recipients and subject come from the text boxes, so any edits made there are
                    // what the controller receives.
                    if (this.controller.sendMail(Registro, txtAddress.Text, txtCC.Text, fileXml, fileXmlResp, filePdf, txtSubject.Text, Registro.ArchivosAdjuntos))
                    {
                        MessageBox.Show("Enviado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Error al enviar correo", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.ToString()}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void consultar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The scheduler is captured here on the UI thread, so the continuation below shows
                // its messages and turns the progress indicator off there.
                TaskScheduler uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                Window parentWindow = Window.GetWindow(this);
                ProgressTask.On(parentWindow);
                Task.Run(() =>
                    {
                        this.controller.consultar(Registro);
                    }).ContinueWith(prevTask =>
                    {
                        // A failure inside consultar arrives here as a faulted task, not in the
                        // catch below, which only sees errors raised while starting the work;
                        // either way the progress indicator is switched off.
                        if (prevTask.IsCompleted && !prevTask.IsFaulted)
                        {
                            // Registro's state fields are read after consultar has run on the same
                            // object.
                            MessageBox.Show($"Respuesta del servicio. Estado: {Registro.EstadoFactura}. Estatus: {Registro.EstatusFactura}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show($"La tarea no ha sido completada con éxito. Error: {prevTask.Exception}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        ProgressTask.Off(parentWindow);
                    }, uiScheduler);

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.ToString()}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnAdjuntos_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog oFile = new OpenFileDialog();
            oFile.Filter = "Todos los archivos (*.*)|*.*";
            oFile.Multiselect = true;
            if (oFile.ShowDialog() == true)
            {
                List<string> fileNames = oFile.FileNames.ToList();
                string archivosAdjuntos = "";
                // Paths are joined with ';' and the trailing one is trimmed, so picking a.pdf and
                // b.png gives "a.pdf;b.png". The new list replaces any earlier attachments.
                fileNames.ForEach(f => archivosAdjuntos += $"{f};");
                this.Registro.ArchivosAdjuntos = archivosAdjuntos.TrimEnd(';');
                txtAA.Text = this.Registro.ArchivosAdjuntos;
            }
        }
    }
}
