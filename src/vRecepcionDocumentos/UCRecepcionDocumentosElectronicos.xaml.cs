/*
 * Loads several received electronic documents from XML files picked together, lists them in
 * dgDocuments and sends the whole batch. The grid's ItemsSource is the state shared between the
 * handlers: btnSearch_Click fills it with the readable messages, and btnSend_Click sends that list
 * and then clears it. A later send click then finds nothing to send until a new search.
 */
using Microsoft.Win32;
using Model.Entities;
using Ninject;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Interaction logic for UCRecepcionDocumentosElectronicos.xaml
    /// </summary>
    public partial class UCRecepcionDocumentosElectronicos : UserControl
    {
        #region Properties
        private IKernel kernel;
        private ControllerRecepcionDocumentos controller;
        #endregion

        #region Methods and Behavior
        public UCRecepcionDocumentosElectronicos(IKernel kernel)
        {
            InitializeComponent();
            controller = kernel.Get<ControllerRecepcionDocumentos>();
            this.kernel = kernel;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Archivos Xml(*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == true)
            {
                List<string> fileNames = openFileDialog.FileNames.ToList();
                List<MensajeReceptor> mensajes = controller.extractDocuments(fileNames);
                // A file that cannot be read gives no message; it is reported and left out.
                if (mensajes.RemoveAll(m => m == null) > 0)
                {
                    MessageBox.Show("Uno o más documentos no se pudieron leer y no se incluyen.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                dgDocuments.ItemsSource = mensajes;
                // With several files selected FileName holds the first one, so the folder shown is
                // that of the first selected file.
                txtFolder.Text = System.IO.Path.GetDirectoryName(openFileDialog.FileName);
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // The cast gives null before any search and after a send has cleared the grid, so the
            // click then does nothing.
            List<MensajeReceptor> mensajes = dgDocuments.ItemsSource as List<MensajeReceptor>;
            if (mensajes == null)
            {
                return;
            }
            List<RegistroHistorial> registroMensajes = controller.send(mensajes);
            // Number of returned records over number of messages; for example, five messages with
            // four records returned shows 4 de 5.
            MessageBox.Show($"{registroMensajes.Count} de {mensajes.Count} Elemento(s) enviado(s) con éxito");
            dgDocuments.ItemsSource = null;   
        }
        private void btnChangeMensaje_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Edits the row's message in place because the grid holds the same objects that are
            // sent; cancelling the dialog leaves it unchanged.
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
