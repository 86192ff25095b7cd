/*
 * Lists pending debit notes for a chosen date range and opens the invoicing wizard for a
 * double-clicked one. Pending debit notes are invoices whose Template equals the configured
 * TemplateDebito and that have no history record yet. The controller is resolved when the control
 * loads. The search runs on a background task that fills CurrentListInvoices, and a continuation
 * on the UI thread binds that list to the grid. After the wizard reports success, the processed
 * invoice is removed from that shared list.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ViewDesktop.Controller;
using ViewDesktop.viewModel;
using Model.Concrete;
using System.Collections.ObjectModel;
using Model.Entities;
using ViewDesktop.Shared;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Lógica de interacción para UCListaNotasDebito.xaml
    /// </summary>
    public partial class UCListaNotasDebito : UserControl
    {
        private IKernel kernel;
        public DateTime SelectedDateStart { get; set; }
        public DateTime SelectedDateEnd { get; set; }

        /// <summary>
        /// Written by the background search and read on the UI thread, both in the continuation and
        /// after the wizard; it is null until the first search completes.
        /// </summary>
        private ObservableCollection<Invoice> CurrentListInvoices;
        private ControllerFacturarCR controller;


        public UCListaNotasDebito(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            this.Loaded += UCListaNotasDebito_Loaded;
        }

        private void UCListaNotasDebito_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                controller = kernel.Get<ControllerFacturarCR>();
                // The dates are set before DataContext is assigned, since these properties raise
                // no change notifications and the bindings read them when the context is set.
                SelectedDateEnd = SelectedDateStart = DateTime.Now;
                mainGrid.DataContext = this;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error al cargar modulo: {ex}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {

            // The scheduler is captured on the UI thread, so the continuation can touch the grid
            // and show messages there.
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Window w = Window.GetWindow(this);
            
            ProgressTask.On(w);

            Task.Run(() => searchInvoices())
                .ContinueWith(prevTask =>
                {
                    // A faulted search shows its exception; in both cases the busy state is turned
                    // off afterwards.
                    if (prevTask.Status == TaskStatus.RanToCompletion)
                    {
                        // Clearing ItemsSource first forces the grid to rebind, and the list is
                        // shown newest first by TxnDate.
                        dgInvoices.ItemsSource = null;
                        dgInvoices.ItemsSource = CurrentListInvoices.OrderByDescending(i => i.TxnDate);
                        
                    }
                    else
                    {
                        MessageBox.Show($"Error al completar la busqueda. {prevTask.Exception}");
                    }
                    
                    ProgressTask.Off(w);
                }, uiScheduler);
        }

        private void searchInvoices()
        {
            CurrentListInvoices = controller.searchInvoices(SelectedDateStart, SelectedDateEnd, true);
        }       
        
        private void dgNotasDebito_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                
                if (dgInvoices.SelectedItem != null)
                {
                    DataGrid dg = (DataGrid)sender;
                    var invoice = (Invoice)dg.SelectedItem;
                    // This check runs before createFactura, so an invoice without items never gets
                    // a key or consecutive number.
                    if (invoice.Items.Count <= 0)
                    {
                        MessageBox.Show("No existen partidas. No se puede realizar el proceso.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    var wizard = kernel.Get<NavigationProcesoFacturaCR>();

                    var facturaElectronica = controller.createFactura(invoice);
                    FacturaElectronicaViewModel viewModel = createFacturaElectronica(invoice, facturaElectronica);
                    // The view model is flagged as a debit note before wizard.init receives it.
                    viewModel.IsNotaDeDebito = true;
                    wizard.init(viewModel);
                    wizard.Owner = App.Current.MainWindow;
                    var result = wizard.ShowDialog();
                    if (result == true)
                    {
                        // The row is found again by TxnID. The grid was bound to a sorted copy
                        // that does not see removals, so it is rebound to the collection itself.
                        var currentInvoice = CurrentListInvoices.Where(i => i.TxnID == invoice.TxnID).FirstOrDefault();
                        CurrentListInvoices.Remove(currentInvoice);
                        dgInvoices.ItemsSource = CurrentListInvoices;
                    }
                }
                
            }
            catch(Exception ex)
            {
                // A missing row is handled above, so any failure here, from the controller or the
                // wizard, is shown as it is.
                MessageBox.Show($"Error al procesar el documento: {ex.Message}", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                Console.WriteLine($"ex: {ex}");
            }


        }

        private FacturaElectronicaViewModel createFacturaElectronica(Invoice invoice, FacturaElectronica facturaElectronica)
        {
            var model = new FacturaElectronicaViewModel();
            model.Invoice = invoice;
            model.FacturaElectronica = facturaElectronica;
            return model;
        }
    }
}
