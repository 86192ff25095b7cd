using System;
using System.Windows;
using System.Windows.Controls;

namespace ViewDesktop.vResetDatabase
{
    /// <summary>
    /// Lógica de interacción para viewResetDatabase.xaml
    /// </summary>
    public partial class viewResetDatabase : Window
    {
        private const string KEY = "1311123";

        public viewResetDatabase()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// When the dialog is shown with ShowDialog, setting DialogResult closes it either way, so
        /// a wrong code ends it with false.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (KEY.Equals(txtClave.Text))
            {
                this.DialogResult = true;
            }else
            {
                this.DialogResult = false;
            }
        }
    }
}
