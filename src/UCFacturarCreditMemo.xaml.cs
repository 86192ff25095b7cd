/*
 * A WPF control that lists credit memos for a date range and lets the user invoice one by
 * double-clicking its row. Construction resolves a credit-memo controller from the Ninject kernel,
 * binds the main grid to this control's date properties and binds the top grid to the controller's
 * configuration. The search button starts a task that sets a wait state, loads the list on the UI
 * thread and then restores the state. A double-click converts the chosen memo to an Invoice and
 * opens an invoicing dialog; if that dialog returns true, the memo is dropped from the cached list
 * and the grid is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Model.Entities;
using ViewDesktop.Controller;
using ViewDesktop.vFacturar;
using Model.Concrete;
using Ninject;

namespace ViewDesktop
{
    /// <summary>
    /// Lógica de interacción para UCFacturarCreditMemo.xaml
    /// </summary>
    public partial class UCFacturarCreditMemo : UserControl
    {
        ControllerCreditMemo controller;
        /// <summary>
        /// Holds the last search result and is bound to the grid; the double-click handler removes
        /// invoiced memos from this same list.
        /// </summary>
        List<CreditMemo> CurrentListCreditMemos;
        DateTime selectedDateStart;
        public DateTime SelectedDateStart
        {
            get { return selectedDateStart; }
            set { selectedDateStart = value; }
        }
        DateTime selectedDateEnd;
        public DateTime SelectedDateEnd
        {
            get { return selectedDateEnd; }
            set { selectedDateEnd = value; }
        }
        private IKernel kernel;
        public UCFacturarCreditMemo(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.controller = kernel.Get<ControllerCreditMemo>();
            // Both bounds start at the same instant, time of day included.
            SelectedDateEnd = SelectedDateStart = DateTime.Now;
            // These properties raise no change notification, so the dates are set before this
            // binding so that it reads them.
            this.mainGrid.DataContext = this;
            this.topGrid.DataContext = this.controller.getConfiguracion();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This catch only sees errors from starting the task; searchCreditMemo reports its
                // own failures.
                Task task = new Task(() => searchCreditMemo());
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar datos.");
                Console.WriteLine("Buscar credits Memo: "+ex.ToString());
            }
        }
        /// <summary>
        /// Runs on a pool thread started by btnSearch_Click, so every UI access goes through
        /// Dispatcher.Invoke.
        /// </summary>
        private async void searchCreditMemo()
        {
            this.Dispatcher.Invoke(() => { this.Cursor = Cursors.Wait; Application.Current.MainWindow.TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo() { ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate }; });
         this.Dispatcher.Invoke(() => dgInvoices.ItemsSource = null);
            // A failed search is kept and shown after the wait state is reset.
            Exception error = null;
            try
            {
                // The query itself runs inside Invoke on the UI thread; an exception it throws
                // passes out through Task.Run and the await into the catch below.
                await Task.Run(() => this.Dispatcher.Invoke(() =>
                {
                    CurrentListCreditMemos = controller.searchCreditsMemo(SelectedDateStart, SelectedDateEnd).ToList();
                    dgInvoices.ItemsSource = CurrentListCreditMemos;
                }));
            }
            catch (Exception ex)
            {
                error = ex;
            }
            this.Dispatcher.Invoke(() => {
                this.Cursor = Cursors.Arrow;
                // This call is already on the dispatcher thread, so the inner Invoke runs at once.
                this.Dispatcher.Invoke(() => Application.Current.MainWindow.TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo() { ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal });
                if (error != null)
                    MessageBox.Show("Error al cargar datos: " + error.Message, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            });
        }

        private void dgInvoices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid grid = (DataGrid)sender;
                // Any exception in the steps below, such as from an empty selection, ends in the
                // select-a-row message.
                CreditMemo creditMemo = (CreditMemo)grid.SelectedItem;
                Invoice invoice = AdapterCreditMemoToInvoice.convert(creditMemo);
                NavigationProcesoFacturaCR newInvoiceVisor = kernel.Get<NavigationProcesoFacturaCR>();
                newInvoiceVisor.init(new viewModel.FacturaElectronicaViewModel { Invoice = invoice, FacturaElectronica = kernel.Get<ControllerFacturarCR>().createFactura(invoice) });
                newInvoiceVisor.Owner = Application.Current.MainWindow;
                if (newInvoiceVisor.ShowDialog() == true)
                {
                    // The memo is matched by the RefNumber of the converted invoice; if none
                    // matches, Remove gets null, returns false and leaves the list unchanged.
                    CreditMemo removeCreditMemo = CurrentListCreditMemos.Where(i => i.RefNumber == invoice.RefNumber).FirstOrDefault();
                    CurrentListCreditMemos.Remove(removeCreditMemo);
                    dgInvoices.ItemsSource = CurrentListCreditMemos;
                    // ItemsSource is given the same list instance again, so Refresh is needed to
                    // show the removal.
                    dgInvoices.Items.Refresh();
                }
                // The configuration is read again after the dialog closes, whatever its result.
                this.topGrid.DataContext = this.controller.getConfiguracion();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Seleccione una fila para realizar esta accion: ",
    "Galteto Facturacion", MessageBoxButton.OK, MessageBoxImage.Exclamation);
               
                Console.WriteLine("ex: " + ex);
            }
        }
    }
}
