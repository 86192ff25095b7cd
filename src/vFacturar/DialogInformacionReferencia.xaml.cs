/*
 * Shows a credit note's reference information through data binding to the object passed in, so any
 * edits land in that same instance; Aceptar closes the dialog with a true DialogResult.
 */
using Model.Entities;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.vFacturar
{
    /// <summary>
    /// Interaction logic for DialogInformacionReferencia.xaml
    /// </summary>
    public partial class DialogInformacionReferencia : Window
    {
        private NotaCreditoElectronicaInformacionReferencia infoReferencia;
        public DialogInformacionReferencia(Model.Entities.NotaCreditoElectronicaInformacionReferencia infoReferencia)
        {
            InitializeComponent();
            this.infoReferencia = infoReferencia;
            this.DataContext = infoReferencia;
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
