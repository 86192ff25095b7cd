/*
 * One row of the users list. The inner grid binds to the User while the outer grid binds to the
 * control itself. select and unselect only recolor the background and the name and email text;
 * they do not change IsSelected, which is a plain property the row never sets.
 */
using Model.Entities;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ViewDesktop.vUser
{
    /// <summary>
    /// Lógica de interacción para UCItemUserOfList.xaml
    /// </summary>
    public partial class UCItemUserOfList : UserControl
    {
        /// <summary>
        /// Parsed once per row from hex strings: the selected background and the unselected grey.
        /// </summary>
        private SolidColorBrush colorSelect = (SolidColorBrush)new BrushConverter().ConvertFrom("#e66a5e");
        private SolidColorBrush colorUnselect = (SolidColorBrush)new BrushConverter().ConvertFrom("#EEEEEE");

        public UCItemUserOfList(User user)
        {
            InitializeComponent();
            gridSubmain.DataContext = user;
            gridMain.DataContext = this;
            User = user;
        }

        public void select()
        {
            gridMain.Background = colorSelect;
            // Text turns white on the selected background and black again in unselect.
            txtName.Foreground = Brushes.White;
            txtEmail.Foreground = Brushes.White;
        }

        public void unselect()
        {
            gridMain.Background = colorUnselect;
            txtName.Foreground = Brushes.Black;
            txtEmail.Foreground = Brushes.Black;
        }

        public User User
        {
            get; set;
        }

        public bool IsSelected
        {
            get; set;
        }
    }
}
