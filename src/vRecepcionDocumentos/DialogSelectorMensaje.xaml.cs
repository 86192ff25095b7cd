/*
 * Lets the user pick one message from a combo box and returns it as an integer through Mensaje.
 * The dialog closes with a true result only when an item was chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Lógica de interacción para DialogSelectorMensaje.xaml
    /// </summary>
    public partial class DialogSelectorMensaje : Window
    {
        public DialogSelectorMensaje()
        {
            InitializeComponent();

        }
        private void btnSuccess_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItem selected = this.cbMensaje.SelectedItem as ComboBoxItem;
            if (selected == null)
            {
                MessageBox.Show("Seleccione un mensaje para continuar.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A null Tag throws here. A tag that does not parse as an integer yields 0 rather than
            // an error, because TryParse's result is ignored.
            String tag = selected.Tag.ToString();
            int mensaje = 0;
            int.TryParse(tag, out mensaje);
            this.Mensaje = mensaje;
            this.DialogResult = true;
        }

        public int Mensaje { get; set; }

    }
}
