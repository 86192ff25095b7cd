/*
 * User administration panel. It lists every user that ControllerUser returns (all except system
 * users) as rows in spUsers and keeps one selected row in current, whose User becomes mainGrid's
 * DataContext for editing. Add, delete, search, save, promote-to-admin and send-email all act on
 * that selection. Rebuilding the list clears the selection and then selects the first visible row.
 */
using Model.Entities;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ViewDesktop.Controller;

namespace ViewDesktop.vUser
{
    /// <summary>
    /// Lógica de interacción para UCUsers.xaml
    /// </summary>
    public partial class UCUsers : UserControl
    {
        private ControllerUser controller;
        /// <summary>
        /// The selected row, or null when nothing is selected; the save, promote and email buttons
        /// refuse to act without it.
        /// </summary>
        private UCItemUserOfList current;
        public UCUsers(IKernel kernel)
        {
            InitializeComponent();
            controller = kernel.Get<ControllerUser>();
            setListUser();
            init();
        }

        private void init()
        {
            User currentUser = Session.getCurrentUser();
            if (currentUser != null)
            {
                // Only a SYSTEM user sees the promote button; for others it keeps its XAML
                // visibility.
                if (currentUser.UserType.Equals(UserType.SYSTEM))
                {
                    btnSetAdmin.Visibility = Visibility.Visible;
                }
            }
        }

        private void setListUser()
        {
            // Resetting current and the DataContext before rebuilding keeps them from pointing at
            // rows that are being removed.
            spUsers.Children.Clear();
            current = null;
            mainGrid.DataContext = null;
            List<User> list = controller.getUserExceptSystem().ToList();
            foreach (User user in list)
            {
                addUserToList(user);
            }
            selectFirstItem();
        }

        private void addUserToList(User user)
        {
            UCItemUserOfList item = new UCItemUserOfList(user);
            item.MouseLeftButtonDown += Item_MouseLeftButtonDown;
            // Inserting at index 0 shows rows in reverse order: users A, B, C from the controller
            // appear as C, B, A, and a newly added user lands on top.
            spUsers.Children.Insert(0, item);
        }


        private void selectFirstItem()
        {
            UCItemUserOfList first = null;
            // Takes the topmost row that is not hidden by a search; the cast assumes every child
            // is a UCItemUserOfList.
            for(int i=0; i<spUsers.Children.Count; i++)
            {                
                if(spUsers.Children[i].Visibility == Visibility.Visible)
                {
                    first = (UCItemUserOfList)spUsers.Children[i];
                    break;
                }
            }

            // A null MouseButtonEventArgs is acceptable because the handler never reads it.
            if(first!=null)Item_MouseLeftButtonDown(first,null);
        }

        /// <summary>
        /// Moves the highlight from the old row to the clicked one and binds the edit area to that
        /// row's User.
        /// </summary>
        private void Item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UCItemUserOfList item = sender as UCItemUserOfList;

            if (current != null) current.unselect();

            item.select();
            current = item;
            mainGrid.DataContext = item.User;
        }

        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            // The new user is added at the top of the list but is not selected.
            User newUser = controller.addUser();
            addUserToList(newUser);
        }

        private void btnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            User user = null;

            // Deletion uses the bound User rather than current; after removal the whole list is
            // rebuilt and the first visible row selected.
            if (mainGrid.DataContext != null)
            {
                user = (User)mainGrid.DataContext;
                controller.removeUser(user);
                setListUser();
                MessageBox.Show("Usuario eliminado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else {
                MessageBox.Show("Seleccione un usuario para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            filterByName(txtSearch.Text);
            selectFirstItem();
        }

        private void filterByName(string textSearch)
        {
            foreach (UCItemUserOfList item in spUsers.Children)
            {
                // Matching ignores case and looks at name or email; a row whose User is null
                // counts as no match. For example, "ana" matches the name "Mariana".
                bool nameContain = item.User?.Name.ToLower().Contains(textSearch.ToLower()) ?? false;
                bool emailContain = item.User?.PersonalInformation.Email.ToLower().Contains(textSearch.ToLower()) ?? false;
                // An empty search makes every row visible again.
                bool vacio = textSearch.Equals(String.Empty);
                if (nameContain || emailContain || vacio)
                {
                    item.Visibility = Visibility.Visible;
                }
                else {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void btnGuardarCambios_Click(object sender, RoutedEventArgs e)
        {
            if (current != null)
            {
                // Edits in the form are bound to this same User object, so updating it saves them.
                controller.update(current.User);
                MessageBox.Show("Los datos han sido guardado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else {
                MessageBox.Show("Seleccione un usuario para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void btnSetAdmin_Click(object sender, RoutedEventArgs e)
        {
            if (current == null)
            {
                MessageBox.Show("Seleccione un usuario para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Promotion is applied and saved at once, without confirmation.
            current.User.UserType = UserType.ADMINISTRADOR;
            controller.update(current.User);
            MessageBox.Show("Actualizado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (current == null)
            {
                MessageBox.Show("Seleccione un usuario para poder realizar esta acción", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The controller reports success as a bool; false is shown as a configuration problem
            // instead of an exception.
            bool result = controller.sendMail(current.User);
            if (result)
            {
                MessageBox.Show("Email enviado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else {
                MessageBox.Show("El email no pudo ser enviado revise su configuración.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
