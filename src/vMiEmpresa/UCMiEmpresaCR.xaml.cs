/*
 * Edits the company configuration record that the controller loads. The record is set as
 * DataContext, so the bound fields change that same Empresa instance, and update later saves it.
 * Each combo box gets its full list from a repository, and its selection is set by looking up the
 * value stored on the record. The button handlers save the record, set the certificate path
 * through a file dialog, and run a token test whose result appears in a message box.
 */
using Model.Abstract;
using Model.Entities;
using Ninject;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ViewDesktop.Controller;
using Microsoft.Win32;
using Model.Concrete;

namespace ViewDesktop.vMiEmpresa
{
    public partial class UCMiEmpresaCR : UserControl
    {
        private IConfiguracionRepository configRepository;
        private ITipoEmpresaRepository tipoEmpresaRepository;
        private ICantonRepository cantonRepository;
        private IProvinciaRepository provinciaRepository;
        /// <summary>
        /// The one record shared by the bindings, the certificate picker and the save handler;
        /// assigning a new object to this field later would not change the DataContext set in the
        /// constructor.
        /// </summary>
        private Empresa empresa;
        private ControllerConfiguracionEmpresa controller;
        private ControllerToken controllerToken;

        public UCMiEmpresaCR(IKernel kernel)
        {
            InitializeComponent();
            this.configRepository = kernel.Get<IConfiguracionRepository>();
            this.tipoEmpresaRepository = kernel.Get<ITipoEmpresaRepository>();
            this.cantonRepository = kernel.Get<ICantonRepository>();
            this.provinciaRepository = kernel.Get<IProvinciaRepository>();
            this.controller = kernel.Get<ControllerConfiguracionEmpresa>();
            this.controllerToken = kernel.Get<ControllerToken>();
            empresa = controller.getEmpresa();

            this.DataContext = empresa;

            this.cbTipoEmpresa.ItemsSource = this.getTiposEmpresa();
            this.cbProvincias.ItemsSource = this.getProvincias();
            this.cbCantones.ItemsSource = this.getCantones();

            // Selections are assigned after ItemsSource so the looked-up objects can match items
            // already in each list; an object that matches none leaves that box without a
            // selection.
            this.cbTipoEmpresa.SelectedItem = this.tipoEmpresaRepository.search(empresa.Tipo);
            this.cbProvincias.SelectedItem = this.provinciaRepository.search(empresa.Provincia);
            this.cbCantones.SelectedItem = this.cantonRepository.search(empresa.Canton);

        }

        private IEnumerable getTiposEmpresa()
        {
            IEnumerable<TipoEmpresa> listTipoEmpresa = this.tipoEmpresaRepository.getAll();
            return listTipoEmpresa;
        }

        private IEnumerable getProvincias()
        {
            
            IEnumerable<Provincia> listProvincia = this.provinciaRepository.getAll();
            return listProvincia;
        }

        private IEnumerable getCantones()
        {
            IEnumerable<Canton> listCanton = this.cantonRepository.getAll();
            return listCanton;
        }


        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Saves whatever the bound controls have pushed into the record, with no checks here;
            // the success message appears once update returns without throwing.
            this.controller.update(empresa);
            MessageBox.Show("Los datos han sido actualizados con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void btnSelectedFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = ".p12";
            openFileDialog.Filter = "Certificado (*.p12)|*.p12";

            if (openFileDialog.ShowDialog() == true)
            {
                string filename = openFileDialog.FileName;
                empresa.RutaCertificado = filename;
                // Makes the text box re-read RutaCertificado from the record, so the chosen path
                // shows even if the entity raises no change notification.
                txtCertificado.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }

        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {

            // Test is called on the UI thread, so the control does not respond until it returns.
            TokenHacienda token = controllerToken.Test();
            if (token.IsFail)
            {

				string estadoRespuesta = String.Format("{0}-{1}", token.IsFail, token.FailDescription);
				MessageBox.Show(string.Format("Fin de la prueba. Resultado: {0}", estadoRespuesta), "Galteto", MessageBoxButton.OK, MessageBoxImage.Warning);

			}
            else
            {

                MessageBox.Show(string.Format("Token consultado con éxito, Token {0}", token.accessToken), "Fenix", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
