/*
 * Shows history records in a grid and lets the user filter, export, delete and re-check them
 * through a ControllerHistorial resolved from the Ninject kernel when the control loads. Each tab
 * index maps to one controller query in refresh, and the date and reference searches replace the
 * grid's contents with their own results. Export, mail sending and status refresh all act on
 * whatever list the grid currently holds, read from ItemsSource. The two long actions run on a
 * thread-pool task, and a continuation on the captured UI scheduler reports the result and hides
 * the progress indicator. controller stays null until Loaded has run, and every handler that uses
 * it depends on that.
 */
using Ninject;
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewDesktop.Controller;
using ViewDesktop.Shared;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for UCHistorial.xaml
    /// </summary>
    public partial class UCHistorial : UserControl
    {
        /// <summary>
        /// Kept to resolve the controller on Loaded and a new detail window on each double click.
        /// </summary>
        private IKernel kernel;
        private ControllerHistorial controller;        
        /// <summary>
        /// Resolving the controller and running the first query happen in the Loaded handler, not
        /// here, so an exception from either is shown in a message box.
        /// </summary>
        public UCHistorial(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            Loaded += UCHistorial_Loaded;
        }

        void UCHistorial_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                controller = kernel.Get<ControllerHistorial>();
                // Index 0 selects the first tab, which refresh maps to today's records.
                tabFilter.SelectedIndex = 0;
                refresh(tabFilter.SelectedIndex);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString(),
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void dgHistorial_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any exception from here through ShowDialog is reported to the user as a request
                // to select a row and is written to the console.
                RegistroHistorial registro = (RegistroHistorial)dgHistorial.SelectedItem;

                ViewDetailHistorial detailView = kernel.Get<ViewDetailHistorial>();
                // Makes the window that hosts this control the owner of the modal detail dialog.
                detailView.Owner = Window.GetWindow(this);
                detailView.Registro = registro;
                detailView.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Seleccione una fila para realizar esta acción: ",
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Console.WriteLine(ex.ToString());
            }
        }

        private void btnReportXls_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.FileName = "ReporteHistorial";
                sfd.DefaultExt = ".pdf";
                sfd.Filter = "Pdf documents (.xlsx)|*.xlsx";

                // ShowDialog returns a nullable bool, and only true (the user confirmed a file
                // name) goes on to build the report.
                Nullable<bool> result = sfd.ShowDialog();
                if (result == true)
                {
                    string filename = sfd.FileName;
                    // The as cast yields null when ItemsSource is not a List<RegistroHistorial>;
                    // refresh and the date search set a List, and the reference search assigns the
                    // controller's sequence as it is.
                    List<RegistroHistorial> registrosHistorial = dgHistorial.ItemsSource as List<RegistroHistorial>;

                    // The controller's bool alone decides whether the success or the error message
                    // is shown.
                    bool reporteGenerado = controller.generarReporteHistorial(registrosHistorial, filename);
                    if (reporteGenerado)
                    {
                        MessageBox.Show("Reporte construido con éxito",
                            "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show("Error al generar reporte.",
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

        private void btnSearchByDates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                vHistorial.SelectorFechas view = new vHistorial.SelectorFechas();
                view.Owner = Window.GetWindow(this);
                

                // Start and End are read from the selector only when it closes with true.
                Nullable<bool> result = view.ShowDialog();
                if (result == true)
                {
                    // ToList makes the grid's source a List, so the export and the background
                    // actions can cast it back.
                    List<RegistroHistorial> registrosHistorial = controller.getHistorialBy(view.Start, view.End).ToList();
                    dgHistorial.ItemsSource = registrosHistorial;
                    MessageBox.Show(String.Format("{0} Registros encontrados en el período seleccionado.", registrosHistorial?.Count),
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Error: {0}", ex),
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnSearchByRefNumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String refNumber = txtToSearch.Text;
                // The test passes for any non-empty text; empty text shows the invalid-reference
                // message instead.
                if ((!refNumber.Equals(String.Empty)) || (refNumber.Length >= 1))
                {
                    IEnumerable<RegistroHistorial> registrosHistorial = controller.getHistorialBy(refNumber);
                    dgHistorial.ItemsSource = registrosHistorial;
                }
                else
                {
                    MessageBox.Show("Número de referencia inválida.", 
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("Error: {0}", ex),
                        "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reloads the grid with the query for the tab that is selected when the mouse button
            // is released.
            Int32 index = tabFilter.SelectedIndex;
            refresh(index);
        }

        private void btnSendMails_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Esta acción puede tomar algunos minutos.¿Desea continuar?", 
                "Galteto Facturación", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            // Only Yes starts the work; any other answer leaves the grid and the progress
            // indicator unchanged.
            if (result == MessageBoxResult.Yes)
            {
                // Captured on the UI thread so the continuation can show message boxes and call
                // ProgressTask.Off there.
                var scheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
                var window = Window.GetWindow(this);
                ViewDesktop.Shared.ProgressTask.On(window);
                // The grid is read here on the UI thread; the work runs off it. The continuation
                // turns the progress indicator off whether the task faulted or not.
                List<RegistroHistorial> registrosHistorial = dgHistorial.ItemsSource as List<RegistroHistorial>;
                System.Threading.Tasks.Task.Run(() => consultarYEnviar(registrosHistorial))
                .ContinueWith(prevTask =>
                {
                    // IsFaulted is set when consultarYEnviar throws, including an exception
                    // rethrown by a controller task's Result; prevTask.Exception then holds it
                    // wrapped in an AggregateException.
                    if (!prevTask.IsFaulted)
                    {
                        MessageBox.Show("Acción finalizada con éxito.",
                                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(String.Format("Error al completar la busqueda. {0}", prevTask.Exception),
                                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    ViewDesktop.Shared.ProgressTask.Off(window);
                }, scheduler);                  
            }
        }

        /// <summary>
        /// Uses the same confirm, background task and UI continuation pattern as the mail button,
        /// but only queries each record's status and sends nothing.
        /// </summary>
        private void btnRefreshStatus_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Esta acción puede tomar algunos minutos.¿Desea continuar?",
                        "Galteto Facturación", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (result == MessageBoxResult.Yes)
            {
                var scheduler = System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
                var window = Window.GetWindow(this);
                ViewDesktop.Shared.ProgressTask.On(window);
                List<RegistroHistorial> registrosHistorial = dgHistorial.ItemsSource as List<RegistroHistorial>;
                System.Threading.Tasks.Task.Run(() => consultar(registrosHistorial))
                .ContinueWith(prevTask =>
                {
                    if (!prevTask.IsFaulted)
                    {
                        MessageBox.Show("Acción finalizada con éxito.",
                                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        MessageBox.Show(String.Format("Error al completar la busqueda. {0}", prevTask.Exception),
                                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    ViewDesktop.Shared.ProgressTask.Off(window);
                }, scheduler);
            }
        }

        private void btnRemoveRegistro_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The button's DataContext is its row's record, so each row's delete button removes
            // its own record.
            RegistroHistorial rh = button.DataContext as RegistroHistorial;
            bool result = controller.remove(rh);
            // When remove returns false nothing is shown and the grid is left as it was.
            if (result)
            {
                // Reloads the current tab's query, which also replaces any date or reference
                // search results shown before.
                refresh(tabFilter.SelectedIndex);
                MessageBox.Show("Elemento eliminado con éxito.",
                        "Galteto", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Wait blocks on each record before the next starts, so records
        /// are queried one at a time in grid order, and the first exception ends the loop and
        /// faults the task.
        /// </summary>
        private void consultar(List<RegistroHistorial> registrosHistorial)
        {
            foreach (RegistroHistorial rh in registrosHistorial)
            {
                controller.consultar(rh).Wait();
            }
        }

        /// <summary>
        /// A mail is sent only for records whose query task returns true; because Result blocks,
        /// each record is queried and mailed before the next one starts.
        /// </summary>
        private void consultarYEnviar(List<RegistroHistorial> registrosHistorial)
        {
            foreach (RegistroHistorial rh in registrosHistorial)
            {
                bool result = controller.consultar(rh).Result;
                if (result)
                {
                    controller.sendAutomaticMail(rh);
                }
            }
        }

        /// <summary>
        /// Index 0 is today, 1 the current month, 2 the previous month, 3 invoices and 4 credit
        /// memos; any other index, for example 5 or -1, loads all records.
        /// </summary>
        private void refresh(Int32 selectedIndex)
        {
            List<RegistroHistorial> registrosHistorial;
            switch (selectedIndex)
            {
                case 0:
                    registrosHistorial = controller.getToday().ToList();
                    break;
                case 1:
                    registrosHistorial = controller.getCurrentMonth().ToList();
                    break;
                case 2:
                    registrosHistorial = controller.getPreviousMonth().ToList();
                    break;
                case 3:
                    registrosHistorial = controller.getInvoices().ToList();
                    break;
                case 4:
                    registrosHistorial = controller.getCreditMemos().ToList();
                    break;
                default:
                    registrosHistorial = controller.getAll().ToList();
                    break;
            }

            dgHistorial.ItemsSource = null;
            // The grid gets a new List of the records ordered newest first by FechaCreacion, the
            // form that the export and the background actions cast back.
            dgHistorial.ItemsSource = registrosHistorial.OrderByDescending(r => r.FechaCreacion).ToList();
        }
    }
}
