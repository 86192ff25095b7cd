/*
 * Searches invoices by a date range through ControllerFacturarCR and lists them newest first, with
 * each selected invoice passed on to a modal electronic-invoice process. The search runs on a
 * thread-pool task that stores its result in CurrentListInvoices, and a continuation on the UI
 * scheduler binds it to the grid. On a double click, the controller builds an electronic invoice
 * from the row, both go into a view model for the process window, and the invoice is removed from
 * the list when that window returns true. The two date properties are bound through
 * mainGrid.DataContext being this control.
 */
using Model.Entities;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewDesktop.Controller;
using ViewDesktop.Shared;
using ViewDesktop.vFacturar;
using ViewDesktop.viewModel;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for UCListaFacturas.xaml
    /// </summary>
    public partial class UCListaFacturas : UserControl
    {
        private IKernel kernel;
        /// <summary>
        /// Written by searchInvoices on a worker thread and read by the UI continuation and the
        /// double-click handler; it stays null until a search completes.
        /// </summary>
        private ObservableCollection<Invoice> CurrentListInvoices;
        
        private ControllerFacturarCR controller;
        public UCListaFacturas(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            Loaded += UCListaFacturas_Loaded;
        }

        private void UCListaFacturas_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                controller = kernel.Get<ControllerFacturarCR>();
                // Both dates start at the current moment; DataContext set to this lets the XAML
                // bind them.
                SelectedDateEnd = SelectedDateStart = DateTime.Now;
                mainGrid.DataContext = this;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error al cargar modulo: " + ex,
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            var window = Window.GetWindow(this);
            ProgressTask.On(window);
            // searchInvoices runs off the UI thread; the continuation on the captured scheduler
            // updates the grid and always turns the progress indicator off.
            Task.Run(() => searchInvoices())
            .ContinueWith(prevTask =>
            {

                if (!prevTask.IsFaulted)
                {
                    dgInvoices.ItemsSource = null;
                    // The grid is bound to a sorted sequence over the collection, newest TxnDate
                    // first.
                    dgInvoices.ItemsSource = CurrentListInvoices.OrderByDescending(i=>i.TxnDate);
                }
                else
                {
                    MessageBox.Show(String.Format("Error al completar la busqueda. {0}", 
                    prevTask.Exception));
                }

                ProgressTask.Off(window);
            }, scheduler);

        }

        private void searchInvoices()
        {
            CurrentListInvoices = controller.searchInvoices(SelectedDateStart, SelectedDateEnd, false);
        }

        private void dgInvoices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
				if (dgInvoices.SelectedItem != null)
				{
					DataGrid dataGrid = (DataGrid)sender;
					Invoice invoice = (Invoice)dataGrid.SelectedItem;

					// Invoices without items stop here, before the controller builds anything.
					if (invoice.Items.Count <= 0)
					{
						MessageBox.Show("No existen partidas. No se puede realizar el proceso.",
					    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						return;
					}

					NavigationProcesoFacturaCR navigationProceso = kernel.Get<NavigationProcesoFacturaCR>();
					// The controller builds the electronic invoice before the process window
					// opens, so an exception here goes to the catch below.
					FacturaElectronica facturaElectronica = controller.createFactura(invoice);
					FacturaElectronicaViewModel viewModel = createFacturaElectronica(invoice, facturaElectronica);
					navigationProceso.init(viewModel);
					navigationProceso.Owner = Application.Current.MainWindow;

					Nullable<bool> result = navigationProceso.ShowDialog();

					if (result == true)
					{
						// The row is matched by TxnID; when no entry matches, Remove receives null
						// and the collection is unchanged.
						Invoice invoiceRemove = CurrentListInvoices.Where(i => i.TxnID == invoice.TxnID).FirstOrDefault();
						CurrentListInvoices.Remove(invoiceRemove);
						// From here on the grid is bound to the collection itself, in the order
						// the controller returned it, not the sorted sequence.
						dgInvoices.ItemsSource = CurrentListInvoices;
					}
				}                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Seleccione una fila para realizar esta acción: " + ex.ToString(),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Console.WriteLine("ex: " + ex);
            }
        }

        private FacturaElectronicaViewModel createFacturaElectronica(Invoice invoice, FacturaElectronica facturaElectronica)
        {
            FacturaElectronicaViewModel viewModel = new FacturaElectronicaViewModel();
            viewModel.Invoice = invoice;
		    viewModel.FacturaElectronica = facturaElectronica;
		    return viewModel;
        }

        public DateTime SelectedDateStart { get; set; }
        public DateTime SelectedDateEnd { get; set; }
    }
}
