/*
 * Builds the dashboard page's side menu. Each UCItemMenu pairs an icon and a caption with a
 * content control that is built here from the kernel, and clicking an item swaps that control into
 * gridMain. The Users entry is added only for ADMINISTRADOR or SYSTEM users. The page also lets
 * the user replace the logo image through ControllerImagen, open their own profile in a modal
 * window, and log out by closing the hosting window and showing the login window in its place.
 */
using Ninject;
using System;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;
using ViewDesktop.vUser;
using Model.Entities;
using ViewDesktop.vRecepcionDocumentos;
using ViewDesktop.vFacturar;
using ViewDesktop.vMiEmpresa;

namespace ViewDesktop
{
    /// <summary>
    /// Lógica de interacción para PagesDashboard.xaml
    /// </summary>
    public partial class PagesDashboard : Page
    {
        /// <summary>
        /// The last menu item clicked; unselectMenu clears its IsSelected before the next item's
        /// content is shown.
        /// </summary>
        private UCItemMenu previous;
        private ControllerImagen controller;
        private User currentUser;
        private IKernel kernel;

        public PagesDashboard(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
            // Read once here and dereferenced by the role check below without a null test, so a
            // session user must exist before this page is constructed.
            currentUser = Session.getCurrentUser();
            controller = kernel.Get<ControllerImagen>();

            // Bindings declared under spMenu resolve against the image controller.
            spMenu.DataContext = controller;

            // Keeps the Mi Empresa item so the constructor can open it once all items exist.
            UCItemMenu mFirstView = null;
            UCItemMenu menu = null;

            //home
            menu = new UCItemMenu("/Art/mHome.png", "Mi Empresa", menu_Click);
            // Every Target is created eagerly, so each section's constructor runs when the
            // dashboard opens, not on its first click.
            menu.Target = new UCMiEmpresaCR(kernel);
            mFirstView = menu;
            spMenu.Children.Add(menu); //mostrar en la ui

            //facturar
            menu = new UCItemMenu("/Art/mInvoice.png", "Facturas", menu_Click);
            menu.Target = new UCListaFacturas(kernel);
            spMenu.Children.Add(menu); //mostrar en la ui

            menu = new UCItemMenu("/Art/mInvoice.png", "Notas Crédito", menu_Click);
            menu.Target = new UCListaNotasCredito(kernel);
            spMenu.Children.Add(menu); //mostrar en la ui

            menu = new UCItemMenu("/Art/mInvoice.png", "Notas de Débito", menu_Click);
            menu.Target = new UCListaNotasDebito(kernel);
            spMenu.Children.Add(menu); //mostrar en la ui

            menu = new UCItemMenu("/Art/mHistorial.png", "Historial", menu_Click);
            menu.Target = new UCHistorial(kernel);
            spMenu.Children.Add(menu);

            menu = new UCItemMenu("/Art/mRecepcion.png", "Documentos Proveedores", menu_Click);
            menu.Target = new UCListRecepcionDocumentoElectronico(kernel);
            spMenu.Children.Add(menu); //mostrar en la ui

            // Only these two roles get the Users section; every other role simply never sees the
            // item.
            if (currentUser.UserType.Equals(UserType.ADMINISTRADOR) || currentUser.UserType.Equals(UserType.SYSTEM))
            {

                menu = new UCItemMenu("/Art/mUser.png", "Usuarios", menu_Click);
                menu.Target = new UCUsers(kernel);
                spMenu.Children.Add(menu); //mostrar en la ui
            }

            //configuracion
            menu = new UCItemMenu("/Art/mConfig.png", "Configuración", menu_Click);
            menu.Target = new UCConfiguracion(kernel);
            spMenu.Children.Add(menu); //mostrar en la ui

            // Simulates a click so the page opens on Mi Empresa; the handler ignores the event
            // args, so a fresh instance is enough.
            menu_Click(mFirstView, new RoutedEventArgs());
        }

        /// <summary>
        /// Any exception here, such as a sender that is not a UCItemMenu, is logged and reported as
        /// "No implementado." instead of propagating.
        /// </summary>
        private void menu_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                unselectMenu();
                UCItemMenu selected = (UCItemMenu)sender;
                previous = selected;
                // Each Target is reused across clicks, and a UIElement can have only one parent,
                // so the grid is emptied before the chosen control is added, even when the same
                // item is clicked twice.
                gridMain.Children.Clear();
                gridMain.Children.Add(selected.Target);
            }
            catch(Exception ex)
            {
                Console.WriteLine("ex: "+ ex.ToString());
                MessageBox.Show("No implementado.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        private void unselectMenu() {
            if (previous != null) previous.IsSelected = false;
        }

        private void btnChangeImage_Click(object sender, RoutedEventArgs e)
        {
            try {
                Microsoft.Win32.OpenFileDialog opd = new Microsoft.Win32.OpenFileDialog();
                opd.DefaultExt = ".png";
                opd.Filter = "Images (*.BMP;*.JPG;*.GIF,*.PNG,*.TIFF)|*.BMP;*.JPG;*.GIF;*.PNG;*.TIFF|All files (*.*)|*.*";

                // ShowDialog returns a nullable bool; only an explicit true means a file was
                // chosen, while false or null counts as cancel.
                Nullable<bool> result = opd.ShowDialog();

                if (result == true)
                {
                    string fileName = opd.FileName;
                    controller.changeImage(fileName);
                    // Forces the logo's Source binding to re-read its value right after the
                    // controller has changed the image.
                    logo.GetBindingExpression(Image.SourceProperty).UpdateTarget();
                }
            } catch(Exception ex) {
                MessageBox.Show("La imagen que intenta agregar no es valida" + ex, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnCloseSesion_Click(object sender, RoutedEventArgs e)
        {
            // The login window is resolved before the dashboard's window closes, then becomes
            // Application.Current.MainWindow and is shown.
            viewLogin login = kernel.Get<viewLogin>();
            Window window = Window.GetWindow(this);
            window.Close();
            Application.Current.MainWindow = login;
            Application.Current.MainWindow.Show();
        }

        private void btnProfile_Click(object sender, RoutedEventArgs e)
        {
            // The user is read from Session again, so the profile form edits the current session
            // object, and the dialog is modal over the dashboard's window.
            viewFormProfile profile = new viewFormProfile(kernel, Session.getCurrentUser());
            profile.Owner = Window.GetWindow(this);
            profile.ShowDialog();
        }
    }
}
