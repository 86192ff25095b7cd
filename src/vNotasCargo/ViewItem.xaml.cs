/*
 * A dialog that edits one invoice line in place. The item passed in is the grid's DataContext, so
 * edits change the caller's object directly. Importe is recomputed from Cantidad and
 * PrecioUnitario when a text box loses focus or on Enter or Tab. The accept button closes the
 * dialog only when every field passes the check.
 */
using Model.Concrete;
using Model.Entities;
using System.Windows;
using System.Windows.Input;
using Model.Abstract;

namespace ViewDesktop.vNotasCargo
{
    public partial class ViewItem : Window
    {
        private Model.Entities.InvoiceItem item;
        private IConfiguracionRepository configRepository;
        public ViewItem()
        {

            this.configRepository = new EFConfiguracionRepository() ;

        }

        /// <summary>
        /// Calls the parameterless constructor first, which creates the repository, and then loads
        /// the XAML.
        /// </summary>
        public ViewItem(Model.Entities.InvoiceItem item) : this()
        {
            this.InitializeComponent();
            this.item = item;
            mainGrid.DataContext = item;
        }

        private void btnSuccess_Click(object sender, RoutedEventArgs e)
        {
            if (isValidItem())
            {
                // Setting DialogResult on a window opened with ShowDialog closes it and makes
                // ShowDialog return true; invalid data keeps the window open.
                DialogResult = true;
            }
            else
            { 
                MessageBox.Show("Revise los datos para continuar", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

             
        }

        private bool isValidItem()
        {
            bool result = true;

            // Every field must be positive or non-empty; a null Concepto or Unidad fails the check.
            if (( item.Cantidad <= 0 )
                || string.IsNullOrEmpty(item.Concepto)
                || ( item.PrecioUnitario <= 0 )
                || string.IsNullOrEmpty(item.Unidad)
                || (item.Importe <= 0))
            {
                result = false;
            }

            return result;

        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Example: Cantidad 3 and PrecioUnitario 4 give Importe 12, which is also written
            // straight into the text box.
            item.Importe = item.Cantidad * item.PrecioUnitario;
            this.txtImporte.Text = item.Importe.ToString();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                item.Importe = item.Cantidad * item.PrecioUnitario;
                this.txtImporte.Text = item.Importe.ToString();
            }
        }
    }
}
