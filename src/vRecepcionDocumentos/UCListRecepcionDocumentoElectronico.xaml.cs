/*
 * Lists received-document history records in a grid and starts reception of new documents.
 * Searching by reference number, by date range or through the filter tabs each replaces
 * dgHistorial.ItemsSource. The export and detail actions read back whatever the grid holds at that
 * moment. Loading an XML file uses a separately resolved reception controller, which extracts and
 * validates the document before the process dialog opens; the history controller from the
 * constructor serves every query. Most handlers catch exceptions and show them in a message box.
 */
using Microsoft.Win32;
using Model.Entities;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewDesktop.vHistorial;
using ViewDesktop.Controller;

namespace ViewDesktop.vRecepcionDocumentos
{
    public partial class UCListRecepcionDocumentoElectronico : UserControl
    {
        /// <summary>
        /// Kept so that windows and the reception controller can be resolved from the container at
        /// the moment each is needed.
        /// </summary>
        private IKernel kernel;
        private ControllerHistorialRecepcionDocumentos controller;
        public UCListRecepcionDocumentoElectronico(IKernel kernel)
        {
            InitializeComponent();
            this.controller = kernel.Get<ControllerHistorialRecepcionDocumentos>();
            this.kernel = kernel;
        }

        private void btnSearchByRefNumber_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string refNumber = txtRefNumber.Text;

                // Only non-empty text reaches the query and empty text gets the warning; text made
                // only of spaces still counts as non-empty.
                if ((!refNumber.Equals(string.Empty)) || (refNumber.Length >= 1))
                {
                
                    IEnumerable<RegistroHistorial> registros = this.controller.getHistorialBy(refNumber);

                    dgHistorial.ItemsSource = registros;

                }
                else
                {
                    MessageBox.Show("Numero de referencia inválida.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // This local reception controller hides the history controller field inside this
            // handler.
            ControllerRecepcionDocumentos controller = this.kernel.Get<ControllerRecepcionDocumentos>();
            openFileDialog.Filter = "Archivos Xml(*.xml)|*.xml|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                string fileName = openFileDialog.FileName;
                // The document is extracted before validation; a file that cannot be read or
                // parsed gives no document, which isValid reports.
                MensajeReceptor document= controller.extractDocument(fileName);
                // Filled by isValid through the out parameter, and shown only when validation
                // fails.
                string messageError = "";
                if (controller.isValid(document, out messageError))
                {
                    NavigationProcesoRecepcionDocumento navigationProceso = this.kernel.Get<NavigationProcesoRecepcionDocumento>();
                    // The document is handed over before the modal dialog opens; ShowDialog blocks
                    // here until the process window closes.
                    navigationProceso.init(document);
                    navigationProceso.Owner = Window.GetWindow(this);
                    navigationProceso.ShowDialog();
                }
                else
                {
                    MessageBox.Show(messageError, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        }

        private void dgHistorial_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cast fails only for a non-null item of another type; that exception, and any
                // from the detail window, lands in the catch, which shows the same selection
                // message.
                RegistroHistorial registro = (RegistroHistorial)dgHistorial.SelectedItem;
                if (registro == null)
                {
                    MessageBox.Show("Seleccione una fila para realizar esta acción: ", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                ViewDetailHistorial detailHistorial = this.kernel.Get<ViewDetailHistorial>();
                detailHistorial.Owner = Window.GetWindow(this);
                // Registro must be set before ShowDialog because the detail window reads it in its
                // Loaded handler to build the subject.
                detailHistorial.Registro = registro;
                detailHistorial.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Seleccione una fila para realizar esta acción: ", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                Console.WriteLine(ex.ToString());
            }

        }

        private void TabItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Takes the tab control's selection at the moment the mouse button is released on a
            // tab.
            int selectedIndex = tabFilter.SelectedIndex;
            this.refresh(selectedIndex);
        }

        private void btnSearchByDates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectorFechas selectorFechas = new SelectorFechas();
                selectorFechas.Owner = Window.GetWindow(this);
                bool? result = selectorFechas.ShowDialog();

                if (result == true)
                {
                    // ToList runs the query once, so the grid and the count in the message use the
                    // same rows.
                    List<RegistroHistorial> resultadosConsulta = this.controller.getHistorialBy(selectorFechas.Start, selectorFechas.End).ToList();

                    this.dgHistorial.ItemsSource = resultadosConsulta;

                    MessageBox.Show(string.Format("{0} Registros encontrados en el período seleccionado.", resultadosConsulta?.Count), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Error: {0}", ex), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }



        }

        private void btnReportXls_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = "ReporteHistorial";
                saveFileDialog.DefaultExt = ".pdf";
                saveFileDialog.Filter = "Pdf documents (.xlsx)|*.xlsx";

                if (saveFileDialog.ShowDialog() == true)
                {
                    string filename = saveFileDialog.FileName;

                    // Exports whatever the grid currently shows, whether it came from a tab, a
                    // reference or a date search; an ItemsSource that is null or not a sequence of
                    // RegistroHistorial yields a null list, which is passed on as is.
                    List<RegistroHistorial> registros = (dgHistorial.ItemsSource as IEnumerable<RegistroHistorial>)?.ToList();

					bool reporteGenerado = this.controller.generarReporteHistorial(registros, filename);

					if (reporteGenerado)
					{
						MessageBox.Show("Reporte construido con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else {
						MessageBox.Show("Error al generar reporte.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.ToString(), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }



        }

        /// <summary>
        /// Maps the tab index to a query: 0 is today, 1 the current month, 2 the previous month,
        /// and any other index, including -1 when no tab is selected, loads all records; for
        /// example, index 3 falls to default and calls getAll.
        /// </summary>
        private void refresh(int selectedIndex)
        {

            List<RegistroHistorial> registros;

            switch (selectedIndex)
            {
                case (0):
                    registros = this.controller.getToday().ToList();
                    break;
                case (1):
                    registros = this.controller.getCurrentMonth().ToList();
                    break;
                case (2):
                    registros = this.controller.getPreviousMonth().ToList();
                    break;
                default:
                    registros = this.controller.getAll().ToList();
                    break;

            }

            // Rows are shown newest first by FechaCreacion; the ordering is deferred, so the grid
            // enumerates a sorted view over the list built above.
            dgHistorial.ItemsSource = registros.OrderByDescending(r => r.FechaCreacion);
        }

    }
}
