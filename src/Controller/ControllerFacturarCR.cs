/*
 * Drives electronic invoicing and debit notes for invoices from the invoice repository.
 * searchInvoices lists invoices in a date range, split by whether their Template equals the
 * configured TemplateDebito, minus those whose TxnID already has a history record. createFactura
 * builds the electronic document with its key and consecutive number, and buildXml and buildPdf
 * write files named from that key into a given folder. facturar sends the document and updates the
 * history record once the status query returns true. The same template comparison sets the
 * debit-note flag in buildXml and facturar.
 */
using Model.Abstract;
using Model.Entities;
using Model.Services;
using Reports;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ViewDesktop.viewModel;
using Model.Concrete;

namespace ViewDesktop.Controller
{
    public class ControllerFacturarCR
    {

        private IImagenRepository imagenRepository;
        private IFacturaElectronicaServices facturaServices;
        private IInvoiceRepository invoiceRepository;
        private IConfiguracionRepository configuracionRepository;
        private IEmpresaCRRepository empresaRepository;
        private ICustomerRepository customerRepository;
        private IRegistroHistorialRepository historialRepository;
        private IMensajeReceptorServices mensajeReceptorServices;
        

        public ControllerFacturarCR(
            IInvoiceRepository invoiceRepository,
            IEmpresaCRRepository empresaRepository,
            ICustomerRepository customerRepository,
            IConfiguracionRepository configuracionRepository,
            IImagenRepository imagenRepository,
            IFacturaElectronicaServices facturaServices,
            IRegistroHistorialRepository historialRepository,
            IMensajeReceptorServices mensajeReceptorServices
            )
        {
            this.invoiceRepository = invoiceRepository;
            this.configuracionRepository = configuracionRepository;
            this.empresaRepository = empresaRepository;
            this.customerRepository = customerRepository;
            this.imagenRepository = imagenRepository;
            this.facturaServices = facturaServices;
            this.historialRepository = historialRepository;
            this.mensajeReceptorServices = mensajeReceptorServices;
        }


        // valida la ruta de la llave cryptografica y si el archivo existe.
        public bool existLlaveCriptografica()
        {
            // Only the first company is used as the issuer; a missing company and an empty path
            // both give false.
            var empresa = empresaRepository.Empresas.FirstOrDefault();
            string llaveCriptografica = empresa?.RutaCertificado ?? "";
            bool retorno = false;

            if (!string.IsNullOrEmpty(llaveCriptografica) 
                && File.Exists(llaveCriptografica))
            {
                retorno = true;
            }

            return retorno;
        }


        public ObservableCollection<Invoice> searchInvoices(DateTime SelectedDateStart, DateTime SelectedDateEnd, bool TipoDebito = false)
        {
            // The configuration is read on every search, so a changed TemplateDebito applies at
            // once. Debit-note mode keeps only invoices whose Template equals it, and normal mode
            // keeps every other invoice.
            var config = configuracionRepository.getConfiguracion();
            var invoices = this.invoiceRepository.InvoicesByDate(SelectedDateStart, SelectedDateEnd);
            if (TipoDebito)
            {
                invoices = invoices.Where(i => i.Template == config.TemplateDebito);
                
            }else
            {
                invoices = invoices.Where(i => i.Template != config.TemplateDebito);
            }
            
            var invoicesList = quitarFacturados(invoices.ToList());
            return parseToObservableCollection(invoicesList);
        }

        private ObservableCollection<Invoice> parseToObservableCollection(List<Invoice> invoices)
        {
            ObservableCollection<Invoice> ocInvoices = new ObservableCollection<Invoice>();
            invoices.ForEach(i => ocInvoices.Add(i));
            return ocInvoices;
        }

        // no se deben mostrar las facturas que ya fueron facturadas.
        //las facturas se distigen por TxnId que son diferentes a los consecutivos de factura electronica
        public List<Invoice> quitarFacturados(List<Invoice> invoices) 
        {
            List<Invoice> invoicesAux = new List<Invoice>();
            foreach (var invoice in invoices)
            {
                // One history lookup is made per invoice; input order is kept, and an empty input
                // yields an empty list.
                if (!historialRepository.exist(invoice.TxnID))
                {
                    invoicesAux.Add(invoice);
                }
            }
            return invoicesAux;

        }


        public Configuracion getConfiguracion()
        {
            return configuracionRepository.getConfiguracion();
        }

        public Empresa getEmpresaEmisor()
        {
            // The first company is refreshed and then read again, so the caller gets the instance
            // the repository holds after the refresh.
            Empresa empresaAux = empresaRepository.Empresas.FirstOrDefault();
            empresaRepository.refresh(empresaAux);
            empresaAux = empresaRepository.Empresas.FirstOrDefault();
            return empresaAux;
        }

        public Customer getCustomer(string customerRef)
        {
            Customer customer = customerRepository.getCustomerBy(customerRef);
            return customer;
        }

        public bool buildXml(FacturaElectronica factura, Invoice invoice, ref string path, bool includeSign = false)
        {
            bool retorno = false;
            try
            {
                var config = getConfiguracion();
                bool isNotaDeDebito = (config.TemplateDebito == invoice.Template);

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                // path arrives as the output folder and leaves as the full file name. It is
                // reassigned before the XML is built, so a false return can still leave it
                // changed.
                path = getXmlName(factura, path);
                XDocument xml = facturaServices.BuildXml(factura, invoice, includeSign, isNotaDeDebito);
                // The XmlWriter settings set UTF-8 as the file's encoding; any failure in building
                // or writing is logged to the console and reported only as false.
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    xml.WriteTo(writer);
                    writer.Flush();
                }
                retorno = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
            }

            return retorno;
        }

        // crea la clave y el numero de consecutivo
        public FacturaElectronica createFactura(Invoice invoice)
        {
            Empresa empresaEmisor = getEmpresaEmisor();
            // The issuer is reloaded first, and the key algorithm is built from that reloaded
            // company.
            AlgoritmoClave algoritmoClave = new AlgoritmoClave(empresaEmisor);

            Customer cliente = getCustomer(invoice.CustomerRef);

            FacturaNumerosGenerados numeros = algoritmoClave.createNumeros(invoice);
            FacturaElectronica factura = FactoryFacturaElectronica.createFrom(invoice, empresaEmisor, cliente);
            // Clave and NumeroConsecutivo from AlgoritmoClave are assigned after createFrom, so
            // these are the values the document keeps.
            factura.Clave = numeros.Clave;
            factura.NumeroConsecutivo = numeros.NumeroConsecutivo;

            return factura;
        }

        public bool buildXml(FacturaElectronica factura, string xml, ref string path)
        {
            bool retorno = false;
            try
            {
                // Writes the given XML text unchanged under the name built from the key; a null
                // xml ends in the catch and returns false.
                path = getXmlName(factura, path);
                string text = xml.ToString();
                File.WriteAllText(path, text);
                retorno = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
            }

            return retorno;
        }

        public async Task<RegistroHistorial> facturar(FacturaElectronica factura, Invoice invoice, string archivosAdjuntos)
        {
            var config = getConfiguracion();
            bool isNotaDebito = (invoice.Template == config.TemplateDebito);
            var registro = await facturaServices.Facturar(factura, invoice, isNotaDebito, archivosAdjuntos);

            // Consultar is only called for a non-null record, and the history is updated only when
            // it returns true; the record is returned either way, null included.
            if (registro != null)
            {
                if(facturaServices.Consultar(registro).Result)
                {
                    update(registro);
                }
                
            }
            return registro;
        }

        private void update(RegistroHistorial registro)
        {
            historialRepository.update(registro);
        }


        public string getLog()
        {
            return facturaServices.LogErrores;
        }

        public bool buildPdf(FacturaElectronica factura, ref string path, bool vistaPrevia = false, bool isRechazado = false, bool isNotaDeDebito = false)
        {
            // retorno is replaced by the result of create. An exception sets it to false and
            // leaves path as the folder, since path is only reassigned after create returns.
            bool retorno = true;
            try
            {
                Imagen logo = new Imagen("resources\\logo.png");
                Imagen imagen = imagenRepository.getSystemImage();
                string pdfPath = getPdfName(factura, path);
                PdfReport pdfReport = new PdfReport(pdfPath, vistaPrevia, isRechazado);
                pdfReport.IsNotaDebito = isNotaDeDebito;
                pdfReport.EmpresaEmisor = factura.Emisor;
                pdfReport.EmpresaReceptor = factura.Receptor;
                pdfReport.Factura = factura;
                // The configuration is read again here and passed to the report with the system
                // image, the logo and a caption that is "Vista Previa" only in preview mode.
                retorno = pdfReport.create(configuracionRepository.getConfiguracion(), imagen, logo, vistaPrevia ? "Vista Previa" : "");
                path = pdfPath;
            }
            catch (Exception ex)
            {
                retorno = false;
                Console.WriteLine($"Error: {ex}");
            }

            return retorno;
        }

       
        private string getXmlName(FacturaElectronica factura, string path)
        {
            // Joins folder and key with a backslash: path "C:\out" and Clave "123" give
            // "C:\out\factura123.xml", and an empty path gives "\factura123.xml".
            string nameXml = string.Format("{0}\\{1}{2}.{3}",
                    path,
                    "factura",
                    factura.Clave,
                    "xml");
            return nameXml;
        }

        private string getPdfName(FacturaElectronica factura, string path)
        {
            // Uses the same pattern with a pdf extension, for example "C:\out\factura123.pdf", so
            // the XML and PDF of one document share a base name.
            string namePdf = string.Format("{0}\\{1}{2}.{3}",
                    path,
                    "factura",
                    factura.Clave,
                    "pdf");
            return namePdf;
        }

        
    }




}
