/*
 * A menu entry showing an image and a title that marks itself selected and passes its mouse press
 * to a callback given at construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ViewDesktop
{
    public partial class UCItemMenu : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        Action<object, RoutedEventArgs> menu_Click;
        bool isSelected;

        public UCItemMenu(string pathImage = "Art/mHome.png", string title = "Titulo", Action<object, RoutedEventArgs> menu_Click = null)
        {
            InitializeComponent();
            this.PathImage = pathImage;
            this.Title = title;
            this.IsSelected = false;
            this.menu_Click = menu_Click;
            // Title and PathImage are assigned before the grid takes this control as its
            // DataContext; only IsSelected raises PropertyChanged afterward.
            this.mainGrid.DataContext = this;
        }

        private void mainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsSelected = true;
            // The callback receives this control as sender, along with the mouse event args.
            this.menu_Click(this, e);
        }

        protected void notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string Title { get; set; }
        public string PathImage { get; set; }
        public UserControl Target { get; set; }

        public bool IsSelected {
            get { return isSelected; }
            set
            {
                this.isSelected = value;
                // The notification fires on every assignment, even when the value is unchanged.
                this.notify("IsSelected");
            }
        }

        public bool IsHover { get; set; }

    }
}
