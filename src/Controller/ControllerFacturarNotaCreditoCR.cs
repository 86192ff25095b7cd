/*
 * Handles electronic credit notes built from credit memos, in the same sequence as the invoice
 * flow. searchCreditsMemo lists credit memos in a date range, minus those whose TxnID already has
 * a history record. createNotaCredito builds the note with its key and consecutive number, and
 * buildXml and buildPdf write files named "notaCredito" plus the key into a given folder. facturar
 * sends the note and updates the history record when the status query returns true.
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
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Concrete;
using ViewDesktop.viewModel;

namespace ViewDesktop.Controller
{
    /// <summary>
    /// This mirrors ControllerFacturarCR for credit memos, but has no template filter.
    /// </summary>
    public class ControllerFacturarNotaCreditoCR
    {

        private IImagenRepository imagenRepository;
        private INotaCreditoElectronicaServices notaCreditoServices;
        private ICreditMemoRepository creditMemoRepository;
        private IConfiguracionRepository configuracionRepository;
        private IEmpresaCRRepository empresaRepository;
        private ICustomerRepository customerRepository;
        private IRegistroHistorialRepository historialRepository;


        public ControllerFacturarNotaCreditoCR(
            ICreditMemoRepository creditMemoRepository,
            IEmpresaCRRepository empresaRepository,
            ICustomerRepository customerRepository,
            IConfiguracionRepository configuracionRepository,
            IImagenRepository imagenRepository,
            IRegistroHistorialRepository historialRepository,
            INotaCreditoElectronicaServices notaCreditoServices
            )
        {
            this.creditMemoRepository = creditMemoRepository;
            this.configuracionRepository = configuracionRepository;
            this.empresaRepository = empresaRepository;
            this.customerRepository = customerRepository;
            this.imagenRepository = imagenRepository;
            this.historialRepository = historialRepository;
            this.notaCreditoServices = notaCreditoServices;
        }

        public ObservableCollection<CreditMemo> searchCreditsMemo(DateTime SelectedDateStart, DateTime SelectedDateEnd)
        {
            // Every credit memo in the range is a candidate; only the history check narrows the
            // list.
            var creditMemos = this.creditMemoRepository.CreditMemoByDate(SelectedDateStart, SelectedDateEnd);
            var creditMemosList = quitarFacturados(creditMemos.ToList());
            return parseToObservableCollection(creditMemosList);
        }

        private ObservableCollection<CreditMemo> parseToObservableCollection(List<CreditMemo> creditMemos)
        {
            ObservableCollection<CreditMemo> ocCreditMemos = new ObservableCollection<CreditMemo>();
            creditMemos.ForEach(i => ocCreditMemos.Add(i));
            return ocCreditMemos;
        }

        // no se deben mostrar las facturas que ya fueron facturadas.
        //las facturas se distigen por TxnId que son diferentes a los consecutivos de factura electronica
        public List<CreditMemo> quitarFacturados(List<CreditMemo> creditMemos)
        {
            List<CreditMemo> creditMemosAux = new List<CreditMemo>();
            foreach (var creditMemo in creditMemos)
            {
                // One history lookup is made per credit memo, keeping input order; an empty input
                // gives an empty list.
                if (!historialRepository.exist(creditMemo.TxnID))
                {
                    creditMemosAux.Add(creditMemo);
                }
            }
            return creditMemosAux;

        }


        public Configuracion getConfiguracion()
        {
            return configuracionRepository.getConfiguracion();
        }

        public Empresa getEmpresaEmisor()
        {
            Empresa empresaAux = empresaRepository.Empresas.FirstOrDefault();
            // Refreshes the company, as the invoice controller does, so that numbering starts from
            // the stored sequences.
            empresaRepository.refresh(empresaAux);
            // The same instance that was passed to refresh is returned, without reading the
            // company list again.
            return empresaAux;
        }

        public Customer getCustomer(string customerRef)
        {
            Customer customer = customerRepository.getCustomerBy(customerRef);
            return customer;
        }

        public bool buildXml(NotaCreditoElectronica notaCredito, CreditMemo creditMemo, ref string path, bool includeSign = false)
        {
            bool retorno = false;
            try
            {
                // path goes in as the folder and comes back as the full file name. It is
                // reassigned before the XML is built, so it can be changed even when false is
                // returned.
                path = getXmlName(notaCredito, path);
                XDocument xml = notaCreditoServices.BuildXml(notaCredito, creditMemo, includeSign);
                // The document is saved from XDocument.ToString, which leaves out the XML
                // declaration; any failure is logged to the console and reported as false.
                File.WriteAllText(path, xml.ToString());
                retorno = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
            }

            return retorno;
        }

        // crea la clave y el numero de consecutivo
        public NotaCreditoElectronica createNotaCredito(CreditMemo creditMemo)
        {
            Empresa empresaEmisor = getEmpresaEmisor();
            // The issuer is refreshed before the key algorithm is built from it.
            AlgoritmoClave algoritmoClave = new AlgoritmoClave(empresaEmisor);

            Customer cliente = getCustomer(creditMemo.CustomerRef);

            FacturaNumerosGenerados numeros = algoritmoClave.createNumeros(creditMemo);
            NotaCreditoElectronica notaCredito = FactoryNotaCreditoElectronica.createFrom(creditMemo, empresaEmisor, cliente);
            // The key and consecutive number from AlgoritmoClave are set after createFrom, so they
            // are the values the note keeps.
            notaCredito.Clave = numeros.Clave;
            notaCredito.NumeroConsecutivo = numeros.NumeroConsecutivo;

            return notaCredito;
        }

        public bool buildXml(NotaCreditoElectronica notaCredito, string xml, ref string path)
        {
            bool retorno = false;
            try
            {
                // Writes caller-supplied XML text as is; a null xml is caught and returns false.
                path = getXmlName(notaCredito, path);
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

        public async Task<RegistroHistorial> facturar(NotaCreditoElectronica notaCredito, CreditMemo creditMemo)
        {
            var registro = await notaCreditoServices.Facturar(notaCredito, creditMemo);

            // Both calls are awaited, and && skips Consultar when no record came back. The history
            // is updated only when the query returns true, and the record is returned either way,
            // possibly null.
            if(registro != null && await notaCreditoServices.Consultar(registro))
            {
                update(registro);
            }
            
            return registro;
        }

        private void update(RegistroHistorial registro)
        {
            historialRepository.update(registro);
        }


        public string getLogErrores()
        {
            return notaCreditoServices.LogErrores;
        }

        /// <summary>
        /// isRechazado comes before vistaPrevia here, the reverse of the invoice controller's
        /// buildPdf, so callers passing the flags by position must follow this order.
        /// </summary>
        public bool buildPdf(NotaCreditoElectronica notaCredito, ref string path, bool isRechazado = false, bool vistaPrevia = false)
        {
            // retorno takes the result of create. An exception sets it to false and leaves path as
            // the folder, since path is reassigned only after create returns.
            bool retorno = true;
            try
            {
                Imagen logo = new Imagen("resources\\logo.png");
                Imagen imagen = imagenRepository.getSystemImage();
                string pdfPath = getPdfName(notaCredito, path);
                PdfReportNotaCredito pdfReport = new PdfReportNotaCredito(pdfPath, vistaPrevia, isRechazado);
                // Only the issuer and the note are given to the report, and the caption is "Vista
                // Previa" only in preview mode.
                pdfReport.EmpresaEmisor = notaCredito.Emisor;
                pdfReport.NotaCredito = notaCredito;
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


        private string getXmlName(NotaCreditoElectronica notaCredito, string path)
        {
            // With path "C:\out" and Clave "123" this gives "C:\out\notaCredito123.xml".
            string nameXml = string.Format("{0}\\{1}{2}.{3}",
                    path,
                    "notaCredito",
                    notaCredito.Clave,
                    "xml");
            return nameXml;
        }

        private string getPdfName(NotaCreditoElectronica notaCredito, string path)
        {
            // Shares the XML's base name, for example "C:\out\notaCredito123.pdf".
            string namePdf = string.Format("{0}\\{1}{2}.{3}",
                    path,
                    "notaCredito",
                    notaCredito.Clave,
                    "pdf");
            return namePdf;
        }


    }




}
