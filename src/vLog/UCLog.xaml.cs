/*
 * Resolves a ControllerLog from the Ninject kernel and binds the result of its getLogs() to the
 * dgLogs grid, once at construction and again whenever the update button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;
using Ninject;
using Model.Entities;

namespace ViewDesktop.vLog
{
    /// <summary>
    /// Interaction logic for UCLog.xaml
    /// </summary>
    public partial class UCLog : UserControl
    {
        private ControllerLog controller;
        public UCLog(IKernel kernel)
        {
            InitializeComponent();
            this.controller = kernel.Get<ControllerLog>();
            this.dgLogs.ItemsSource = this.controller.getLogs();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The source is cleared first so the grid drops its old binding; if getLogs returns
            // the same collection instance, assigning it again alone would not refresh the grid.
            this.dgLogs.ItemsSource = null;
            this.dgLogs.ItemsSource = this.controller.getLogs();
        }
    }
}
