/*
 * Starts the desktop application. It first checks through an EF context that the database exists,
 * and if it does not, it shows a message and stops. Otherwise it makes sure a relative temp folder
 * exists, empties that folder's files and sets the thread cultures from configuration. Only then
 * does it build a Ninject kernel and resolve the login window from it as the main window. The
 * kernel has to be configured before the window is resolved, because the window's dependencies
 * come from these bindings.
 */
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Mocks;
using Model.Services;
using Ninject;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using ViewDesktop.vUser;

namespace ViewDesktop
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created in ConfigureContainer, so it is null until then and stays null when startup ends
        /// at the missing-database branch.
        /// </summary>
        private StandardKernel container;
        /// <summary>
        /// A relative path, so the folder is looked up in the process's current working directory,
        /// which is not necessarily the executable's folder.
        /// </summary>
        private const string nameFolderTemp = "temp";

        /// <summary>
        /// When the database is missing, only the message is shown and the application shuts down
        /// without opening the login window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (existDatabase())
            {
                createFolderSiNoExiste();
                // Deletes only files at the top level of the temp folder; subfolders and their
                // contents are left. A file that cannot be deleted, e.g. one still open, is skipped.
                dropTemporalFiles();
                // The culture is set after the base startup but before the login window is built,
                // so that window's construction and later work on this UI thread see the
                // configured culture.
                base.OnStartup(e);
                this.setRegion();
            }
            else
            {
                MessageBox.Show("La base de datos no esta disponible.\nComuniquese con su administrador de sistemas.", "Galteto Facturación", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Shutdown();
                // Shutdown returns to this method, so without this return the container would
                // still be built and the login window shown.
                return;
            }
            // Runs only on the success branch, and ComposeObjects must come after it because it
            // resolves from the kernel created here.
            ConfigureContainer();
            ComposeObjects();
        }

        private void createFolderSiNoExiste()
        {
            var folderExiste = Directory.Exists(nameFolderTemp);
            if (!folderExiste)
                Directory.CreateDirectory(nameFolderTemp);
        }

        private void dropTemporalFiles()
        {
            var directoryInfo = new DirectoryInfo(nameFolderTemp);

            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            }
        }

        private bool existDatabase()
        {
            bool bExist = false;
            // The context is disposed right after the check, so its resources are released before
            // the rest of startup.
            using (var context = new EFDbContext())
            {
                bExist = context.Database.Exists();
            }
            return bExist;
        }

        private void ConfigureContainer()
        {
            container = new StandardKernel();
            // Binds the kernel to itself so that classes resolved from it can take the
            // StandardKernel as a constructor argument and resolve further objects on demand.
            container.Bind<StandardKernel>().ToConstant(container);

            // Every binding uses transient scope: each Get or injection makes a new instance, so
            // repositories and services are not shared between windows or calls.
            container.Bind<IEmpresaCRRepository>().To<EFEmpresaCRRepository>().InTransientScope();
            container.Bind<ICustomerRepository>().To<QBCustomerRepository>().InTransientScope();
            container.Bind<IImagenRepository>().To<EFImagenRepository>().InTransientScope();
            container.Bind<IConfiguracionRepository>().To<EFConfiguracionRepository>().InTransientScope();
            container.Bind<IInvoiceRepository>().To<QBInvoiceRepository>().InTransientScope();
            container.Bind<ICreditMemoRepository>().To<QBCreditMemoRepository>().InTransientScope();
            container.Bind<IFormaPagoRepository>().To<MockFormaPagoRepository>().InTransientScope();
            container.Bind<IMetodoPagoRepository>().To<MockMetodoPagoRepository>().InTransientScope();
            container.Bind<ICondicionPagoRepository>().To<MockCondicionPagoRepository>().InTransientScope();
            container.Bind<IMonedaRepository>().To<MockMonedaRepository>().InTransientScope();
            container.Bind<ILanguageRepository>().To<MockLanguageRepository>().InTransientScope();
            container.Bind<ITipoUnidadAddendaRepository>().To<MockTipoUnidadAddendaRepository>().InTransientScope();
            container.Bind<ITipoUnidadMedidaAddendaRepository>().To<MockTipoUnidadMedidaAddendaRepository>().InTransientScope();
            container.Bind<ITipoTaxAddendaRepository>().To<MockTipoTaxAddendaRepository>().InTransientScope();
            container.Bind<ITaxCategoryAddendaRepository>().To<MockTaxCategoryAddendaRepository>().InTransientScope();
            container.Bind<IUserRepository>().To<EFUserRepository>().InTransientScope();
            container.Bind<ILogRepository>().To<EFLogRepository>().InTransientScope();
            container.Bind<IRegistroHistorialRepository>().To<EFRegistroHistorialRepository>().InTransientScope();
            container.Bind<IFacturaElectronicaServices>().To<FacturaElectronicaServices>().InTransientScope();
            container.Bind<INotaCreditoElectronicaServices>().To<NotaCreditoElectronicaServices>().InTransientScope();
            container.Bind<ITipoEmpresaRepository>().To<MockTipoEmpresaRepository>().InTransientScope();
            container.Bind<ICantonRepository>().To<MockCantonRepository>().InTransientScope();
            container.Bind<IProvinciaRepository>().To<MockProvinciaRepository>().InTransientScope();
            container.Bind<IMensajeReceptorServices>().To<MensajeReceptorServices>().InTransientScope();
        }

        private void ComposeObjects()
        {
            // Resolving through the kernel lets Ninject fill the login window's constructor
            // dependencies from the bindings above, and assigning MainWindow before Show makes it
            // the application's main window.
            Current.MainWindow = container.Get<viewLogin>();
            Current.MainWindow.Show();
        }

        private void setRegion()
        {
            // AppSettings returns null when the CultureInfo key is missing, and the code then
            // falls back to es-MX. A name that CultureInfo does not recognise throws
            // CultureNotFoundException during startup.
            var regionString = System.Configuration.ConfigurationManager.AppSettings["CultureInfo"] ?? "es-MX";
            var cultureInfo = new CultureInfo(regionString);
            // These assignments change only the current thread, which is the UI thread here; other
            // threads keep their own cultures.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }
    }
}
