/*
 * A detail window for one received-document history record, which the caller must assign to
 * Registro before the window loads. On Loaded it resolves the history controller, puts it in
 * reception mode through IsRecepcion, and builds the mail subject from the record. Saving and
 * mailing both derive two XML paths from a file dialog: the chosen name with .xml, and the same
 * name prefixed with Respuesta-. The status query runs on a worker thread while ProgressTask is
 * switched on for the window, and the result is shown back on the UI thread.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Model.Entities;
using Ninject;
using ViewDesktop.Controller;
using Microsoft.Win32;
using ViewDesktop.Shared;

namespace ViewDesktop.vRecepcionDocumentos
{
	public partial class ViewDetailHistorial : Window
	{
		/// <summary>
		/// Assigned in the Loaded handler and not in the constructor, so every button handler
		/// depends on the window having loaded first.
		/// </summary>
		private ControllerHistorial controller;
		private IKernel kernel;

		public RegistroHistorial Registro { get; set; }

		public ViewDetailHistorial(IKernel kernel) : base() {

			this.InitializeComponent();
			this.kernel = kernel;
			this.Loaded += viewDetailHistorial_Loaded;
		}

		
		private void viewDetailHistorial_Loaded(object sender, RoutedEventArgs e)
		{
			this.controller = kernel.Get<ControllerHistorial>();
			this.controller.IsRecepcion = true;
			this.setSubject();
		}

		private void setSubject()
		{

			// Registro must already be set here; a null record throws inside the Loaded handler.
			txtSubject.Text = string.Format("Respuesta Aceptación documento No. {0} del Proveedor:{1}", Registro.NumeroConsecutivo, Registro.NombreEmpresaEmisor);
		}

		private void saveAll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.FileName = string.Format("{0}", Registro.Clave);

				if (saveFileDialog.ShowDialog() == true)
				{
					// Example: choosing folder\ABC.txt gives folder\ABC.xml and
					// folder\Respuesta-ABC.xml; any extension typed in the dialog is dropped.
					string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
					string directory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
					string srcXmlFile = System.IO.Path.Combine(directory, string.Format("{0}.xml", fileNameWithoutExtension));
					string responseXmlFile = System.IO.Path.Combine(directory, string.Format("Respuesta-{0}.xml", fileNameWithoutExtension));

					bool result = true;

					// The && short-circuits, so the response XML is written only if the source XML
					// saved; the message reports a failure of either one.
					result = result && this.controller.saveXml(Registro.FacturaXml, srcXmlFile);
					result = result && this.controller.saveXml(Registro.RespuestaXml, responseXmlFile);

					string messageSuccess = result ? "Archivos guardados con éxito." : "Error al guardar archivos";
					MessageBox.Show(messageSuccess, "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error: " + ex.ToString(), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void sendMail_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.FileName = string.Format("{0}", Registro.Clave);

				if (saveFileDialog.ShowDialog() == true)
				{
					string fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
					string directory = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
					string srcXmlFile = System.IO.Path.Combine(directory, string.Format("{0}.xml", fileNameWithoutExtension));
					string responseXmlFile = System.IO.Path.Combine(directory, string.Format("Respuesta-{0}.xml", fileNameWithoutExtension));


					// The paths are built the same way as in saveAll_Click and passed to the
					// controller with the address, CC and subject; the dialog itself only picks
					// names and writes nothing.
					if (controller.sendMailRecepcion(Registro, txtAddress.Text, txtCC.Text, srcXmlFile, responseXmlFile,txtSubject.Text))
					{
						MessageBox.Show("Enviado con éxito", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					else
					{
						MessageBox.Show("Error al enviar correo", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error: " + ex.ToString(), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

    private void consultar_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				
					// Captured on the UI thread so the continuation can show message boxes and
					// switch ProgressTask off on that thread.
					var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
					var window = Window.GetWindow(this);
					ProgressTask.On(window);
					Task.Run(() =>
					{
						// The continuation reads EstadoFactura and EstatusFactura from this same
						// Registro object after consultar returns.
						controller.consultar(this.Registro);
					}).ContinueWith((Task prevTask) =>
						{

							// A task that threw counts as completed and faulted, so it takes the
							// error branch with its AggregateException; ProgressTask.Off runs once
							// either message box is closed.
							if (prevTask.IsCompleted && !prevTask.IsFaulted)
							{
								MessageBox.Show(string.Format("Respuesta del servicio. Estado: {0}. Estatus{1}", Registro.EstadoFactura, Registro.EstatusFactura), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Information);
							}
							else {

								MessageBox.Show(string.Format("La tarea no ha sido completada con éxito. Error: {0}", prevTask.Exception), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
							}
							ProgressTask.Off(window);


						}, uiScheduler);
				

			}catch(Exception ex)
			{
				// Exceptions thrown inside the task never reach this catch; they show up through
				// prevTask in the continuation.
				MessageBox.Show("Error: " + ex.ToString(), "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Error);
			}

		}
	}
}
