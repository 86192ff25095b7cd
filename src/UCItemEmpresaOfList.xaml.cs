/*
 * A list entry for one company that binds its inner grid to the entity and its outer grid to
 * itself, and swaps colours when selected. select and unselect only repaint, while the owning list
 * tracks which item is current.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Model.Entities;

namespace ViewDesktop
{
    public partial class UCItemEmpresaOfList : UserControl
    {
        /// <summary>
        /// Both brushes are parsed from hex strings once for each item.
        /// </summary>
        SolidColorBrush colorSelect = (SolidColorBrush)(new BrushConverter().ConvertFrom("#6ABD2D"));
        SolidColorBrush colorUnselect = (SolidColorBrush)(new BrushConverter().ConvertFrom("#EEEEEE"));
        public UCItemEmpresaOfList(Empresa empresa)
        {
            InitializeComponent();
            gridSubmain.DataContext = empresa;
            gridMain.DataContext = this;
            Empresa = empresa;
        }

        public void select()
        {
            gridMain.Background = colorSelect;
            this.txtNombre.Foreground = Brushes.White;
            this.txtRfc.Foreground = Brushes.White;
        }

        public void unselect()
        {
            gridMain.Background = colorUnselect;
            this.txtNombre.Foreground = Brushes.Black;
            this.txtRfc.Foreground = Brushes.Black;
        }

        public Empresa Empresa { get; set; }
        public bool IsSelected { get; set; }
    }
}
