/*
 * Loads one received electronic document from an XML file the user picks, shows it in a form and
 * submits it. btnSearch_Click stores the extracted MensajeReceptor and binds it to formGrid, and
 * btnSend_Click later sends that same instance, so a file is expected to be loaded first. When a
 * send returns a record, ViewDetailHistorial opens with it.
 */
using Microsoft.Win32;
using Model.Entities;
using Ninject;
using Ninject.Parameters;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Interaction logic for UCFormRecepcionDocumentoElectronico.xaml
    /// </summary>
    public partial class UCFormRecepcionDocumentoElectronico : UserControl
    {
        #region Properties
        private IKernel kernel;
        private ControllerRecepcionDocumentos controller;
        /// <summary>
        /// Shared by the search and send handlers and also set as formGrid's DataContext, so the
        /// form's bindings read from this object.
        /// </summary>
        public MensajeReceptor MensajeReceptor { get; set; }
        #endregion

        #region Methods and Behavior
        public UCFormRecepcionDocumentoElectronico(IKernel kernel)
        {
            InitializeComponent();
            // The controller and the result window both come from the injected kernel, which is
            // kept for use in btnSend_Click.
            controller = kernel.Get<ControllerRecepcionDocumentos>();
            this.kernel = kernel;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Archivos Xml(*.xml)|*.xml|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName;
                MensajeReceptor mensaje = controller.extractDocument(fileName);
                // A null result means the file could not be read; the earlier document, binding
                // and folder text then stay as they were.
                if (mensaje == null)
                {
                    MessageBox.Show("Error al leer documento.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                MensajeReceptor = mensaje;
                formGrid.DataContext = MensajeReceptor;
                txtFolder.Text = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Result blocks this handler until the controller's send task finishes; a null record
            // is treated as a failed reception.
            RegistroHistorial registro = controller.send(MensajeReceptor).Result;
            if (registro == null)
            {
                MessageBox.Show("Error al recibir el documento", "Galteto", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                ViewDetailHistorial viewDetailHistorial = kernel.Get<ViewDetailHistorial>();
                viewDetailHistorial.Registro = registro;
                viewDetailHistorial.Owner = Window.GetWindow(this);
                viewDetailHistorial.ShowDialog();
            }
        }

        private void btnChangeMensaje_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The DataContext is the message the button is bound to; the chosen value is written
            // straight onto it, and cancelling the dialog leaves it unchanged.
            MensajeReceptor mensajeReceptor = button.DataContext as MensajeReceptor;
            DialogSelectorMensaje dialogSelectorMensaje = new DialogSelectorMensaje();
            dialogSelectorMensaje.Owner = Window.GetWindow(this);
            if (dialogSelectorMensaje.ShowDialog() == true)
            {
                mensajeReceptor.Mensaje = dialogSelectorMensaje.Mensaje;
            }
        }
        #endregion
    }
}
