/*
 * Hosts the document-reception flow. init resolves a reception page from the Ninject kernel, hands
 * it the receiver message and navigates to it, so init must be called for the window to show any
 * page.
 */
using Model.Entities;
using Ninject;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace ViewDesktop.vRecepcionDocumentos
{
    /// <summary>
    /// Lógica de interacción para NavigationProcesoRecepcionDocumento.xaml
    /// </summary>
    public partial class NavigationProcesoRecepcionDocumento : NavigationWindow
    {
        private IKernel kernel;

        public NavigationProcesoRecepcionDocumento(IKernel kernel)
        {
            InitializeComponent();
            this.kernel = kernel;
        }

        public void init(MensajeReceptor mensajeReceptor)
        {
            PageRecepcionDocumento page = this.kernel.Get<PageRecepcionDocumento>();
            page.MensajeReceptor = mensajeReceptor;
            this.Navigate(page);
        }
    }
}
