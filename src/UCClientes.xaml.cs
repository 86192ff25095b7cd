/*
 * Shows the client companies as a stacked list beside an editing grid, with a controller from the
 * Ninject kernel doing the data work. Clicking an item marks it selected and makes its entity the
 * grid's DataContext. The current field and that DataContext are set and cleared together, and the
 * save and delete buttons read them. Rebuilding and searching change which children are visible
 * and then select the first visible one again, while clearing all clients runs on a pool task that
 * sends its UI work back through the Dispatcher.
 */
using Model.Entities;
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

namespace ViewDesktop
{
    public partial class UCClientes : UserControl
    {
        ControllerClientes controller;
        /// <summary>
        /// The item painted as selected; null after a rebuild until a click or selectFirstItem
        /// picks one.
        /// </summary>
        UCItemEmpresaOfList current;
        public UCClientes(IKernel kernel)
        {
            InitializeComponent();
            controller = kernel.Get<ControllerClientes>();
            setListEmpresasClientes();
        }

        /// <summary>
        /// Rebuilds the list from scratch and then selects the first visible item. If the list is
        /// empty, nothing is selected and mainGrid is cleared.
        /// </summary>
        private void setListEmpresasClientes()
        {
            spClientes.Children.Clear();
            current = null;
            mainGrid.DataContext = null;
            // Items are inserted at the top, so the controller's order is reversed on screen: [A,
            // B, C] shows as C, B, A, and C is the one selected afterward.
            List<Empresa> list = controller.getListEmpresasClientes().ToList();
            foreach (Empresa empresa in list)
            {
                addEmpresaToList(empresa);
            }

            selectFirstItem();
        }

        /// <summary>
        /// Walks the children in display order and selects the first one the search filter has not
        /// collapsed; when none is visible the selection is left as it was.
        /// </summary>
        private void selectFirstItem()
        {
            UCItemEmpresaOfList firstItem = null;
            for (int i = 0; i < spClientes.Children.Count; i++)
            {
                if (spClientes.Children[i].Visibility == Visibility.Visible)
                {
                    firstItem = (UCItemEmpresaOfList)spClientes.Children[i];
                    break;
                }
            }

            // The handler only reads the sender, so passing null event args lets it be reused for
            // selection from code.
            if (firstItem != null)
                Item_MouseLeftButtonDown(firstItem, null);
        }

        private void btnAddCliente_Click(object sender, RoutedEventArgs e)
        {
            // The new company is placed at the top of the list but not selected, so the grid keeps
            // showing the previous one.
            Empresa empresa = controller.addEmpresaCliente();
            addEmpresaToList(empresa);
        }

        private void btnDeleteCliente_Click(object sender, RoutedEventArgs e)
        {
            Empresa empresaCliente = null;
            // The grid's DataContext serves as the selection marker here; the rebuild afterward
            // drops the removed item and reselects the top visible one.
            if (mainGrid.DataContext != null)
            {
                empresaCliente = (Empresa)mainGrid.DataContext;
                this.controller.removeEmpresasCliente(empresaCliente);
                setListEmpresasClientes();
                MessageBox.Show("Empresa eliminada con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                MessageBox.Show("Seleccione una empresa para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void addEmpresaToList(Empresa empresa)
        {
            UCItemEmpresaOfList item = new UCItemEmpresaOfList(empresa);
            // Every item routes its left mouse press to the shared selection handler.
            item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
            spClientes.Children.Insert(0, item);
        }

        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UCItemEmpresaOfList currentTmp = (UCItemEmpresaOfList)sender;
            // The old item is repainted before the new one is highlighted; with no earlier
            // selection the null-conditional skips that step.
            current?.unselect();
            currentTmp.select();
            current = currentTmp;
            // Binding the grid to the entity lets edits in the form change it before
            // btnGuardarCambios_Click hands it to saveChanges.
            mainGrid.DataContext = currentTmp.Empresa;
        }

        #region Events

        private void btnGuardarCambios_Click(object sender, RoutedEventArgs e)
        {
            if (current != null)
            {
                this.controller.saveChanges(this.current.Empresa);
                MessageBox.Show("Los datos han sido guardado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);

            }
            else
            {
                MessageBox.Show("Seleccione una empresa para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void btnImportClientes_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Opcion no implementada", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void btnClearClientes_Click(object sender, RoutedEventArgs e)
        {
            // Work starts on a pool thread so the click returns at once; removeClientes goes back
            // to the UI thread for every control it touches.
            Task task = new Task(() => removeClientes());
            task.Start();
        }

        private async void removeClientes()
        {
            this.Dispatcher.Invoke(() => {
                // A wait cursor and an indeterminate taskbar progress bar show while the removal
                // runs.
                this.Cursor = Cursors.Wait;
                Application.Current.MainWindow.TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo { ProgressState = System.Windows.Shell.TaskbarItemProgressState.Indeterminate };
            });


            // The removal is marshalled back onto the UI thread through Dispatcher.Invoke, so it
            // runs there while the pool task waits. A failure is kept and shown below.
            Exception error = null;
            try
            {
                await Task.Run(() => this.Dispatcher.Invoke(() => this.controller.removeAllEmpresasCliente()));
            }
            catch (Exception ex)
            {
                error = ex;
            }

            this.Dispatcher.Invoke(() => {
                // Cursor and taskbar are restored on both outcomes; on failure the list is not
                // rebuilt.
                this.Cursor = Cursors.Arrow;
                this.Dispatcher.Invoke(() => Application.Current.MainWindow.TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo { ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal });
                if (error != null)
                {
                    MessageBox.Show("Error al eliminar los clientes: " + error.Message, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                setListEmpresasClientes();
                MessageBox.Show("Datos eliminados correctamente", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            this.filterByName(this.txtSearch.Text);
            this.selectFirstItem();
        }

        public void filterByName(string textSearch)
        {
            foreach (UCItemEmpresaOfList item in this.spClientes.Children)
            {
                // Matching ignores case by lowering both sides, so searching "acme" keeps an item
                // named "ACME Norte". An item with no Empresa counts as not matching.
                bool isContains = item.Empresa?.Nombre.ToLower().Contains(textSearch.ToLower()) ?? false;
                bool empty = textSearch.Equals(String.Empty);
                // An empty search box makes every item visible again.
                if (isContains || empty)
                {
                    item.Visibility = Visibility.Visible;
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

    }
}
