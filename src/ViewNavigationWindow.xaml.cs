/*
 * Hosts the application in a NavigationWindow that navigates straight to a PagesDashboard resolved
 * from the kernel. If building the window or the dashboard throws, it logs the error, shows a stop
 * message and shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ninject;

namespace ViewDesktop
{
    /// <summary>
    /// Lógica de interacción para ViewNavigationWindow.xaml
    /// </summary>
    public partial class ViewNavigationWindow : NavigationWindow
    {   
        public ViewNavigationWindow(StandardKernel kernel)
        {
            try {
                InitializeComponent();
                // Resolving the dashboard also builds every menu section, so data access errors
                // from those constructors surface here.
                Navigate(kernel.Get<PagesDashboard>());
            } catch (System.Data.Entity.Core.ProviderIncompatibleException ex) {
                Console.WriteLine("Error al ejecutar la aplicación:\n" + ex);
                MessageBox.Show("No se pudo iniciar la aplicación de forma correcta:\n"
                    + "* Revise la configuración de la base de datos"
                     , "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Stop);
                // Both branches end the application right after the message is closed.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                Application.Current.Shutdown();
            } catch (Exception ex) {
                Console.WriteLine("Error al ejecutar la aplicacion:\n" + ex);
                MessageBox.Show("No se pudo iniciar la aplicación de forma correcta:\n"
                    + "* Revise el log de errores",
                    "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Stop);
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                Application.Current.Shutdown();
            }
        }
    }
}
