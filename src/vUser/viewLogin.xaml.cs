/*
 * Checks the user name and password through a controller resolved at construction. On success it
 * replaces the application's main window with a navigation window taken from the kernel.
 */
using Ninject;
using System;
using ViewDesktop.Controller;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ViewDesktop.vUser
{
    /// <summary>
    /// Lógica de interacción para viewLogin.xaml
    /// </summary>
    public partial class viewLogin : Window
    {
        private ControllerUser controller;
        private IKernel kernel;

        public viewLogin(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            controller = kernel.Get<ControllerUser>();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool acceso = controller.login(txtUserName.Text, passwordBox.Password);
                if (acceso)
                {
                    // The navigation window is resolved before this window closes. It is then made
                    // the application's MainWindow and shown.
                    ViewNavigationWindow navWindow = this.kernel.Get<ViewNavigationWindow>();
                    this.Close();
                    Application.Current.MainWindow = navWindow;
                    Application.Current.MainWindow.Show();
                }
                else
                {
                    MessageBox.Show("No es posible iniciar sesion con los datos proporcionados",
                              "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // Every exception from login, whatever its cause, is reported to the user as a
                // server configuration problem. The details go only to the console.
                Console.WriteLine(ex.ToString());
                MessageBox.Show("Error al iniciar la aplicacion: \n* Revise la configuracion del servidor", 
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the password box runs the same login as the button, passing the key
                // event args on as the routed event args.
                this.btnLogin_Click(sender, e);
            }
        }
    }
}
