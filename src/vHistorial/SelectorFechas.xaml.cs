using System;
using System.Windows;
using System.Windows.Controls;

namespace ViewDesktop.vHistorial
{
    /// <summary>
    /// Interaction logic for SelectorFechas.xaml
    /// </summary>
    public partial class SelectorFechas : Window
    {
        
        public SelectorFechas()
        {
            InitializeComponent();
            Loaded += SelectorFechas_Loaded;
        }

        /// <summary>
        /// Both pickers start at the current date and time.
        /// </summary>
        private void SelectorFechas_Loaded(object sender, RoutedEventArgs e)
        {
            dpFrom.SelectedDate = DateTime.Now;
            dpTo.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Start is the start of the first picked day and End the last instant of the last one, so
        /// both days are searched whole; End before Start is not rejected here. Setting
        /// DialogResult closes the dialog.
        /// </summary>
        private void btnSuccess_Click(object sender, RoutedEventArgs e)
        {
            Start = dpFrom.SelectedDate.Value.Date;
            End = dpTo.SelectedDate.Value.Date.AddDays(1).AddTicks(-1);
            DialogResult = true;
        }

        private void btnFail_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

    }
}
