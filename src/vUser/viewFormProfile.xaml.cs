/*
 * Modal window that hosts UCFormUser in profile mode for the given user.
 */
using Ninject;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;
using Model.Entities;

namespace ViewDesktop.vUser
{
    /// <summary>
    /// Lógica de interacción para viewFormProfile.xaml
    /// </summary>
    public partial class viewFormProfile : Window
    {

        public viewFormProfile(IKernel kernel, User currentUser)
        {
            InitializeComponent();
            UCFormUser formUser = new UCFormUser(kernel.Get<ControllerUser>(), kernel);
            // Profile mode enables the password box and locks the role selector.
            formUser.IsProfile = true;
            mainGrid.Children.Add(formUser);
            formUser.DataContext = currentUser;
        }
    }
}
