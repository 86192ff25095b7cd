/*
 * Shows one history record after a document is received and lets the user save its invoice and
 * response XML to disk, email them, or query the record's status. On Loaded, a history controller
 * is resolved from the kernel and flagged for reception, and the subject line is filled from the
 * record. The caller must set Registro before the page loads, since setSubject and every handler
 * read it. The save and email handlers derive the same pair of file paths from one save dialog.
 * The status query runs on a worker thread behind a progress overlay on the owner window.
 */
using Microsoft.Win32;
using Model.Entities;
using Ninject;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using ViewDesktop.Controller;
using ViewDesktop.Shared;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Lógica de interacción para PageDetailHistorial.xaml
    /// </summary>
    public partial class PageDetailHistorial
    {
        private ControllerHistorial controller;
        private IKernel kernel;

        public PageDetailHistorial(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            // Controller creation and subject setup wait for Loaded so that Registro, which the
            // navigating page sets after construction, is available.
            this.Loaded += PageDetailHistorial_Loaded;
        }

        private void PageDetailHistorial_Loaded(object sender, RoutedEventArgs e)
        {
            controller = this.kernel.Get<ControllerHistorial>();
            controller.IsRecepcion = true;
            setSubject();
        }

        public RegistroHistorial Registro { get; set; }

        private void setSubject()
        {
            // For example, with NumeroConsecutivo 45 and issuer "Proveedor X" the subject becomes
            // "Respuesta Aceptación documento No. 45 del Proveedor:Proveedor X", with no space
            // after the colon.
            this.txtSubject.Text = String.Format("Respuesta Aceptación documento No. {0} del Proveedor:{1}",
                this.Registro.NumeroConsecutivo,
                this.Registro.NombreEmpresaEmisor);
        }

        /// <summary>
        /// Metodo que guarda los documentos en la computadora.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saveAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // The dialog only picks a folder and a base name, which defaults to the record's
                // Clave.
                saveFileDialog.FileName = String.Format("{0}", this.Registro.Clave);
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    String newFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    String directory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    String xml = System.IO.Path.Combine(directory, String.Format("{0}.xml", newFileName));
                    String respuestaXml = System.IO.Path.Combine(directory, String.Format("Respuesta-{0}.xml", newFileName));
                    bool saved = true;

                    // The && chain short-circuits: if the invoice XML fails to save, the response
                    // XML is not attempted, and one message reports both.
                    saved = saved && this.controller.saveXml(this.Registro.FacturaXml, xml);
                    saved = saved && this.controller.saveXml(this.Registro.RespuestaXml,respuestaXml);

                    String msg = saved ? "Archivos guardados con éxito." : "Error al guardar archivos";
                    MessageBox.Show(msg,
                            "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialog, the path handling or the controller are shown in
                // full through ex.ToString().
                MessageBox.Show("Error: " + ex.ToString(),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Metodo para enviar por correo
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sendMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = String.Format("{0}", this.Registro.Clave);
                bool? result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    // Builds the same two paths as saveAll_Click. It passes them to the controller
                    // along with the address, the CC and the subject text, which the user may have
                    // edited. The returned bool picks the message.
                    String newFileName = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                    String directory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                    String xml = System.IO.Path.Combine(directory, String.Format("{0}.xml", newFileName));
                    String respuestaXml = System.IO.Path.Combine(directory, String.Format("Respuesta-{0}.xml", newFileName));

                    if (this.controller.sendMailRecepcion(Registro, this.txtAddress.Text, this.txtCC.Text,
                        xml, respuestaXml, this.txtSubject.Text))
                    {
                        MessageBox.Show("Enviado con éxito",
                            "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Error al enviar correo",
                            "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString(),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void consultar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captured on the UI thread so the continuation, which shows message boxes and
                // removes the overlay, runs back on the dispatcher.
                var uiContext = TaskScheduler.FromCurrentSynchronizationContext();
                Window owner = Window.GetWindow(this);
                // Off is called only from the continuation, which runs whether the query succeeds
                // or faults.
                ProgressTask.On(owner);
                Task.Run(() =>
                {
                    // The continuation reads EstadoFactura and EstatusFactura from this same
                    // Registro, so the query's results come back through that object.
                    this.controller.consultar(this.Registro);
                })
                .ContinueWith
                (prevTask =>
                {
                    // IsCompleted is also true for a faulted task, so IsFaulted is what sends
                    // control to the error branch.
                    if (prevTask.IsCompleted && !prevTask.IsFaulted)
                    {
                        MessageBox.Show(String.Format("Respuesta del servicio. Estado: {0}. Estatus{1}",
                            this.Registro.EstadoFactura, this.Registro.EstatusFactura),
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        // The cast lets ?? fall back to the task itself when Exception is null.
                        // Otherwise the AggregateException wrapping whatever consultar threw is
                        // shown.
                        MessageBox.Show(String.Format("La tarea no ha sido completada con éxito. Error: {0}",
                            (object)prevTask.Exception ?? prevTask),
                            "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    ProgressTask.Off(owner);
                }, uiContext);
            }
            catch (Exception ex)
            {
                // Only catches errors raised while starting the work; failures inside consultar
                // surface through the continuation instead.
                MessageBox.Show("Error: " + ex.ToString(),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
