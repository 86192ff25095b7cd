/*
 * Shows the application configuration for editing and handles its buttons. The constructor
 * resolves a controller from the kernel and binds the main grid to the controller's configuration
 * object, so edits in the view and the folder choices below change that same object. Saving and
 * synchronising are passed to the controller. Each folder button picks a directory and writes it
 * into one of three folder properties, chosen by the button's Tag.
 */
using Model.Entities;
using Ninject;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ViewDesktop.Controller;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for UCConfiguracion.xaml
    /// </summary>
    public partial class UCConfiguracion : System.Windows.Controls.UserControl
    {
        private IKernel kernel;
        private ControllerConfiguracion controller;
        public UCConfiguracion(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            // ControllerConfiguracion has no explicit binding, so Ninject creates a new instance
            // for each control.
            controller = kernel.Get<ControllerConfiguracion>();
            mainGrid.DataContext = controller.Configuracion;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // No exception is caught here, so a failure in update leaves the click handler before
            // the success message is shown.
            controller.update();
            System.Windows.MessageBox.Show("Actualizado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void btnSincronizar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                controller.sincronizarTimbresConsumidos();
                System.Windows.MessageBox.Show("Sincronizado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                // The exception is formatted with ToString, so the message includes its type, its
                // text and the stack trace.
                System.Windows.MessageBox.Show($"Error: {ex}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            
        }

        private void btnSelectedFolder_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as System.Windows.Controls.Button;
            // Tag is read as a string, so a button without a Tag yields null and matches no case
            // below.
            var tag = button.Tag as string;
            var configuracion = mainGrid.DataContext as Configuracion;
            var path = getSelectedPath();
            // Empty covers both a cancelled dialog and a chosen directory that does not exist; see
            // getSelectedPath.
            if (string.IsNullOrEmpty(path))
            {
                System.Windows.MessageBox.Show("Seleccione una carpeta válida para realizar esta acción", "Galteto", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Tags other than 1, 2 or 3 change nothing, but the grid is still rebound below.
            switch (tag)
            {
                // Factura
                case "1":
                    configuracion.CarpetaFactura = path; break;
                // Nota de crédito
                case "2":
                    configuracion.CarpetaNotaDeCredito = path; break;
                // Nota de debito
                case "3":
                    configuracion.CarpetaNotaDeDebito = path; break;
            }
            // The configuration tells no binding of the change, so the grid is bound again to show it.
            mainGrid.DataContext = null;
            mainGrid.DataContext = configuracion;
        }

        private string getSelectedPath()
        {
            // Starts empty, so any path that does not reach a valid selection returns the empty
            // string.
            var path = "";
            using (var fbd = new FolderBrowserDialog())
            {
                var result = fbd.ShowDialog();

                // Takes OK or Yes as confirmation; any other result leaves path empty.
                if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
                {
                    path = fbd.SelectedPath;

                    // Rejects a selection that does not exist on disk, and the caller treats this
                    // the same as a cancel.
                    if (!Directory.Exists(path))
                    {
                        path = "";
                    }
                }
            }
            return path;
        }
    }
}
