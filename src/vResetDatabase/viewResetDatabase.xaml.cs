/*
 * Asks for a key and closes with a true dialog result only when it matches the ResetDatabaseKey
 * app setting, read once when the type loads. Any mismatch closes with false.
 */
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
        private static readonly string KEY = System.Configuration.ConfigurationManager.AppSettings["ResetDatabaseKey"];

        public viewResetDatabase()
        {
            InitializeComponent();
            
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // A missing or empty setting rejects every entry, including an empty text box.
            if (!string.IsNullOrEmpty(KEY) && KEY.Equals(txtClave.Text))
            {
                this.DialogResult = true;
            }else
            {
                this.DialogResult = false;
            }
        }
    }
}
