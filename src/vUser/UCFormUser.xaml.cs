/*
 * Edit form for one User supplied through DataContext. Saving checks email and username
 * availability with ControllerUser, applies a new password only in profile mode, then updates the
 * user. IsProfile switches the form into profile mode, where the password box is cleared and
 * enabled and the role selector is locked.
 */
using Model.Entities;
using Ninject;
using System;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vUser
{
    /// <summary>
    /// Lógica de interacción para UCFormUser.xaml
    /// </summary>
    public partial class UCFormUser : UserControl
    {
        private ControllerUser controller;
        private IKernel kernel;
        /// <summary>
        /// True only when the form edits the logged-in user's own profile; gates whether the
        /// password box is applied on save.
        /// </summary>
        private bool isProfile;

        public UCFormUser(ControllerUser controller, IKernel kernel)
        {
            InitializeComponent();
            this.controller = controller;
            this.kernel = kernel;
            // The role list offers every UserType value.
            cbRol.ItemsSource = Enum.GetValues(typeof(UserType));
            // Stores false only; the setter touches the controls just for true, so their XAML
            // state stays in effect here.
            IsProfile = false;
        }

        private void btnGuardarCambios_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                User user = this.DataContext as User;
                if (controller.isValidEmail(user) && controller.isValidUsername(user))
                {
                    // The hash is put on the user before update so both changes are saved
                    // together.
                    setPassword(user);
                    controller.update(user);
                    MessageBox.Show("Guardado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("El Correo Electrónico o el nombre del usuario ya existe.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch(Exception ex) {
                Console.WriteLine("ex: " + ex.ToString());
                MessageBox.Show("No se pudieron guardar los cambios.\n* Error: " + ex.Message, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void setPassword(User user)
        {
            // Outside profile mode, or with an empty box, the stored Password is left unchanged,
            // so a blank field means keep the current password.
            if (isProfile)
            {
                if (passwordBox.Password.Length > 0)
                {
                    user.Password = user.HashPassword(passwordBox.Password);
                }
            }
        }

        public bool IsProfile
        {
            get
            {
                return isProfile;
            }
            set
            {
                // Only true changes the controls; setting false afterwards stores the flag but
                // leaves them in profile state.
                if (value)
                {
                    passwordBox.Password = "";
                    passwordBox.IsEnabled = true;
                    cbRol.IsEnabled = false;
                }
                this.isProfile = value;
            }
        }
    }
}
