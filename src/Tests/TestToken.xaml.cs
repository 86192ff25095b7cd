/*
 * Test window that asks the token controller for a token and reports the outcome in a message box.
 */
using Model.Concrete;
using Ninject;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;

namespace ViewDesktop.Tests
{
    /// <summary>
    /// Lógica de interacción para TestToken.xaml
    /// </summary>
    public partial class TestToken : Window
    {
        private ControllerToken controller;
        public TestToken(IKernel kernel)
        {
            // The controller is resolved from the kernel before InitializeComponent, so it exists
            // before the button can be clicked.
            controller = kernel.Get<ControllerToken>();

            InitializeComponent();
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            TokenHacienda token = controller.Test();

            string msg = string.Format("{0}-{1}",
                token.IsFail, 
                token.FailDescription);

            // A failed token shows its IsFail flag and description as a warning; otherwise the
            // access token itself is shown.
            if (token.IsFail)
            {
                MessageBox.Show(string.Format("Fin de la prueba. Resultado: {0}", msg), "Galteto", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(string.Format("Fin de la prueba, Toke: {0}", token.accessToken), "Galteto", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            
        }
    }
}
