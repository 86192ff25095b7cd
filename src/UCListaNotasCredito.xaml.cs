/*
 * Searches credit memos by a date range through ControllerFacturarNotaCreditoCR and passes a
 * selected memo to a modal electronic credit-note process. The search runs on a thread-pool task
 * that fills CurrentListCreditMemos, and a continuation on the UI scheduler binds that list to the
 * grid in controller order. On a double click, the controller builds the electronic credit note,
 * the process window opens, and when it returns true the memo is dropped from the list. The
 * controller is resolved in the constructor, so it is ready before any handler runs.
 */
using Model.Entities;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewDesktop.Controller;
using ViewDesktop.vFacturar;
using ViewDesktop.viewModel;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for UCListaNotasCredito.xaml
    /// </summary>
    public partial class UCListaNotasCredito : UserControl
    {
        private ControllerFacturarNotaCreditoCR controller;
        /// <summary>
        /// A plain List raises no change notifications, which is why the grid is refreshed by hand
        /// after a removal.
        /// </summary>
        private List<CreditMemo> CurrentListCreditMemos;
        private IKernel kernel;
        public UCListaNotasCredito(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            // Resolved here rather than on Loaded, so a resolution failure propagates to whoever
            // constructs the control.
            controller = kernel.Get<ControllerFacturarNotaCreditoCR>();
            SelectedDateStart = SelectedDateEnd = DateTime.Now;
            // DataContext set to this lets the XAML bind both dates, which start at the current
            // moment.
            mainGrid.DataContext = this;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            var window = Window.GetWindow(this);
            Shared.ProgressTask.On(window);
            
            // searchCreditMemo runs off the UI thread; the continuation on the captured scheduler
            // binds the results and always hides the progress indicator.
            Task.Run(() => searchCreditMemo())
            .ContinueWith(prevTask =>
            {
                if (!prevTask.IsFaulted)
                {
                    dgCreditMemos.ItemsSource = null;
                    dgCreditMemos.ItemsSource = CurrentListCreditMemos;
                }
                else
                {
                    MessageBox.Show(String.Format("Error al completar la busqueda. {0}",
                        prevTask.Exception));
                }

                Shared.ProgressTask.Off(window);
            }, scheduler);
        }

        private void searchCreditMemo()
        {
            CurrentListCreditMemos = controller.searchCreditsMemo(SelectedDateStart, SelectedDateEnd).ToList();
        }

        private void dgCreditMemos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DataGrid dataGrid = (DataGrid)sender;
                CreditMemo creditMemo = (CreditMemo)dataGrid.SelectedItem;
                // A double click with no row selected does nothing.
                if (creditMemo == null)
                    return;

                NavigationProcesoNotaCreditoCR nav = kernel.Get<NavigationProcesoNotaCreditoCR>();
                // The controller builds the electronic credit note before the window opens, so an
                // exception here goes to the catch below.
                NotaCreditoElectronica notaCreditoElectronica = controller.createNotaCredito(creditMemo);
                NotaCreditoElectronicaViewModel viewModel = createNotaCredito(creditMemo, notaCreditoElectronica);
                nav.init(viewModel);
                nav.Owner = Application.Current.MainWindow;

                Nullable<bool> result = nav.ShowDialog();
                if (result == true)
                {
                    // Matched by RefNumber; when several memos share a number only the first is
                    // removed.
                    CreditMemo creditMemoRemove = CurrentListCreditMemos
                        .Where(i => i.RefNumber == creditMemo.RefNumber).FirstOrDefault();
                    CurrentListCreditMemos.Remove(creditMemoRemove);
                    dgCreditMemos.ItemsSource = CurrentListCreditMemos;
                    // Reassigning the same List instance does not redraw the grid, so Refresh
                    // makes the removed row disappear.
                    dgCreditMemos.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Seleccione una fila para realizar esta acción: {0}", ex),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Console.WriteLine("ex: " + ex);
            }
        }

        private NotaCreditoElectronicaViewModel createNotaCredito(CreditMemo creditMemo, NotaCreditoElectronica notaCreditoElectronica)
        {
            NotaCreditoElectronicaViewModel viewModel = new NotaCreditoElectronicaViewModel();
            viewModel.CreditMemo = creditMemo;
            viewModel.NotaCreditoElectronica = notaCreditoElectronica;
            return viewModel;
        }

        public DateTime SelectedDateStart { get; set; }
        public DateTime SelectedDateEnd { get; set; }
    }
}
