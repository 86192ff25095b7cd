/*
 * Serves the history of issued electronic documents. It queries stored RegistroHistorial records
 * by date range, text or document type, refreshes a record through the invoice service, exports a
 * list to a spreadsheet, and rebuilds XML and PDF files to attach to outgoing mail. Every history
 * query except the two type queries drops TIPO_RECEPCION records in memory after the repository
 * returns them. File output goes through saveXml and savePdf, and savePdf picks the PDF generator
 * by searching the XML for a root tag. consultar, saveXml, the report export and the two
 * bool-returning mail senders catch failures, print them to the console and return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using Reports;

namespace ViewDesktop.Controller
{
    /**
     * Clase encargada de realizar las operaciones sobre el historial de facturas
     */
    public class ControllerHistorial
    {
        /// <summary>
        /// The dependencies are assigned once in the constructor and never reassigned.
        /// configuracionRepository is queried again on every PDF render and every mail, so
        /// configuration changes take effect without rebuilding the controller.
        /// </summary>
        private IConfiguracionRepository configuracionRepository;
        private IRegistroHistorialRepository historialRepository;
        private IFacturaElectronicaServices facturaServices;
        private IImagenRepository imagenRepository;
        /// <summary>
        /// empresaRepository is read only by the spreadsheet export, and customerRepository only by
        /// getCustomer.
        /// </summary>
        private IEmpresaCRRepository empresaRepository;
        private ICustomerRepository customerRepository;

        /**
         * Constructor, pide las dependencias necesarias
         */
        public ControllerHistorial(IRegistroHistorialRepository historialRepository,
            IFacturaElectronicaServices facturaServices, 
            IImagenRepository imagenRepository, 
            IConfiguracionRepository configuracionRepository,
            IEmpresaCRRepository empresaRepository,
            ICustomerRepository customerRepository)
        {
            // Arguments are stored without checks, so a null dependency only fails when a method
            // that uses it runs.
            this.historialRepository = historialRepository;
            this.facturaServices = facturaServices;
            this.configuracionRepository = configuracionRepository;
            this.imagenRepository = imagenRepository;
            this.empresaRepository = empresaRepository;
            this.customerRepository = customerRepository;
        }

        /**
         * Retorna todos las facturas en el historial
         */
        public IEnumerable<RegistroHistorial> getAll()
        {
            // ToList makes the filtered result a fixed list, so enumerating it again does not
            // rerun includeInFilter.
            var facturas = historialRepository.getAll();

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas entre 2 rangos de fechas
         */
        public IEnumerable<RegistroHistorial> getHistorialBy(DateTime from, DateTime to)
        {
            // Both bounds go straight to the repository, which decides whether they are inclusive;
            // this method only removes received-document records from the result.
            var facturas = historialRepository.getBy(from, to);

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();


            return facturas;
        }

        /**
         * Retorna las facturas con un dato en particular
         */
        public IEnumerable<RegistroHistorial> getHistorialBy(string txtToSearch)
        {
            // Text matching happens in the repository. If nothing matches, or every match is a
            // received document, the result is an empty list.
            var facturas = historialRepository.getBy(txtToSearch);

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas del día actual
         */
        public IEnumerable<RegistroHistorial> getToday()
        {
            // The range runs from midnight today (DateTime.Today) to the current instant
            // (DateTime.Now), both in local time.
            var facturas = historialRepository.getBy(DateTime.Today, DateTime.Now);

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h));

            // Unlike the other queries, no ToList is applied here. The result is lazy, and
            // includeInFilter runs again each time the caller enumerates it.
            return facturas;
        }

        /**
         * Retorna las facturas del mes en curso
         */
        public IEnumerable<RegistroHistorial> getCurrentMonth()
        {
            // For any day of a month, the range runs from the 1st of that month at 00:00 up to
            // now.
            var startMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            var facturas = historialRepository.getBy(startMonth, DateTime.Now);

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas del mes anterior
         */
        public IEnumerable<RegistroHistorial> getPreviousMonth()
        {
            var startMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            var endMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);

            // DaysInMonth is computed for the month before the current one, so it returns that
            // month's length: 31 for December, 28 or 29 for February.
            int days = DateTime.DaysInMonth(startMonth.AddMonths(-1).Year, startMonth.AddMonths(-1).Month);

            startMonth = startMonth.AddMonths(-1);
            // endMonth always lands on the 1st of the current month at 00:00. For example, in
            // January startMonth rolls back to the 1st of December of the previous year (AddMonths
            // handles the year change), days is 31, and endMonth becomes the 1st of January.
            endMonth = startMonth.AddDays(days);

            var facturas = historialRepository.getBy(startMonth, endMonth);

            //Se filtran (en memoria) los registros para NO pertenezcan a recepción de documentos
            facturas = facturas.Where(h => includeInFilter(h)).ToList();

            return facturas;
        }

        /**
         * Retorna las facturas emitidas
         */
        public IEnumerable<RegistroHistorial> getInvoices()
        {
            // The selection rests entirely on getByTipo with the invoice type constant; no
            // includeInFilter pass is applied.
            var facturas = historialRepository.getByTipo(RegistroHistorial.TIPO_DOC_FACTURA);

            return facturas;
        }

        /**
         * Retorna las notas de crédito emitidas
         */
        public IEnumerable<RegistroHistorial> getCreditMemos()
        {
            // Same as getInvoices, but with the credit-note type constant.
            var facturas = historialRepository.getByTipo(RegistroHistorial.TIPO_DOC_NOTACREDITO);

            return facturas;
        }

        /**
         * Verifica si se incluye en los filtros estándar
         */
        private bool includeInFilter(RegistroHistorial registro)
        {
            // Null entries in a repository result are dropped instead of being examined.
            if (registro == null)
                return false;

            // Keeps every record whose TipoDocumento is anything other than TIPO_RECEPCION.
            // ControllerHistorialRecepcionDocumentos applies the opposite test, so the two
            // controllers split the same records between them.
            bool include = !registro.TipoDocumento.Equals(RegistroHistorial.TIPO_RECEPCION);
            return include;
        }

        /**
        * Realiza la consulta sobre el registro
        */
        public async Task<bool> consultar(RegistroHistorial registro)
        {
            // The initial true is always overwritten, either by the service's answer or by false
            // when the service or the update throws.
            bool consultadoConExito = true;
            try
            {
                consultadoConExito = await facturaServices.Consultar(registro);

                if (consultadoConExito)
                {
                    // The record is persisted only after the service reports success, so this
                    // method leaves the stored record untouched on failure.
                    update(registro);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception from the service or the repository is printed and turned into a
                // false return instead of reaching the caller.
                Console.WriteLine("Error: {0}", ex);
                consultadoConExito = false;
            }

            return consultadoConExito;
        }

        /**
         * Realiza una actualización sobre el registro
         */
        private void update(RegistroHistorial registro)
        {
            // Delegates directly to the repository; no checks are made here.
            historialRepository.update(registro);
        }

        /**
         * Guarda el archivo xml
         */
        public bool saveXml(string contentXml, string path)
        {
            // Returns false instead of throwing on any failure, including a null path or an
            // unwritable folder.
            var result = true;
            try
            {
                // The extension check ignores case: 'doc' becomes 'doc.xml', while 'DOC.XML' is
                // kept as it is.
                if (!path.ToLower().EndsWith(".xml"))
                {
                    path = String.Format("{0}.xml", path);
                }

                // WriteAllText replaces any existing file at that path.
                File.WriteAllText(path, contentXml);
            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine("Error: {0}", e);
            }
            return result;
        }

        /**
         * Guarda el archivo en formato PDF
         */
        public bool savePdf(RegistroHistorial registro, string contentXml, string path)
        {

            // Only the folder and base name of path are kept, and the extension is forced to pdf.
            // Both 'out\A.xml' and 'out\A.pdf' produce 'out\A.pdf'.
            var fileName = Path.GetFileNameWithoutExtension(path);
            var dir = Path.GetDirectoryName(path);

            // The separator is a literal backslash, matching the Windows-style paths built
            // elsewhere in this class.
            var archivoPDF = String.Format("{0}\\{1}.{2}", dir, fileName, "pdf");

            bool resultadoProceso = false;

            //Revisar si es una factura o nota de crédito
            var isNotaCredito = contentXml.Contains("<NotaCreditoElectronica");
            var isNotaDebito = contentXml.Contains("<NotaDebitoElectronica");
            var isFactura = contentXml.Contains("<FacturaElectronica");

            // The three checks are independent. If no root-tag string is found, nothing is
            // generated and false is returned. If several match, each generator writes to the same
            // archivoPDF and the last one's result is returned.
            if (isNotaCredito)
            {
                resultadoProceso = createNotaCredito(registro, contentXml, archivoPDF);
                System.Console.WriteLine("IsNotaCredito: " + resultadoProceso);
            }

            if (isFactura)
            {
                resultadoProceso = createFactura(registro, contentXml, archivoPDF);
                System.Console.WriteLine("isFactura: " + resultadoProceso);
            }

            if (isNotaDebito)
            {
                resultadoProceso = createNotaDebito(registro, contentXml, archivoPDF);
                System.Console.WriteLine("isNotaDebito: " + resultadoProceso);
            }

            return resultadoProceso;
        }

        /**
         * Retorna la información de un cliente
         */
        public Customer getCustomer(string customerRef)
        {
            // customerRef is passed straight to the repository. sendAutomaticMail passes an empty
            // string when the record has no CustomerRef.
            Customer customer = customerRepository.getCustomerBy(customerRef);
            return customer;
        }

        /**
         * Crea una factura
         */
        private bool createFactura(RegistroHistorial registro, string contentXml, string filePdf)
        {
            // Parses the stored XML back into a FacturaElectronica, then overwrites OtrasSenas,
            // Memo, MedioPago, Terminos and PlazoCredito with the values held on the history
            // record, so the PDF shows the record's values rather than those in the XML.
            bool result = true;
            try
            {
                XmlFacturaElectronica xmlFactura = new XmlFacturaElectronica();
                FacturaElectronica factura = xmlFactura.createFromXml(contentXml);

                // The logo path is relative, so it depends on the process's current directory. The
                // system image comes from the repository, and both images are handed to the
                // report.
                var imagen = new Imagen("resources\\logo.png");
                Imagen imagenSistema = imagenRepository.getSystemImage();

                PdfReport pdfReport = new PdfReport(filePdf, false, false);

                //Agregar al xml
                factura.Receptor.OtrasSenas = registro.OtrasSenas;
                factura.Memo = registro.Memo;
                factura.MedioPago = registro.MedioPago;
                factura.Otros.Terminos = registro.Terminos;
                factura.PlazoCredito = registro.PlazoCredito;

                pdfReport.EmpresaEmisor = factura.Emisor;
                pdfReport.EmpresaReceptor = factura.Receptor;
                pdfReport.Factura = factura;


                // The result is the report's own boolean. Any exception from parsing, field
                // assignment or rendering becomes false.
                result = pdfReport.create(configuracionRepository.getConfiguracion(), imagenSistema, imagen, "");

            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine(e.ToString());
            }
            return result;
        }

        /**
        * Elimina un registro del historial de facturas (almacenado en Base de datos)
        */
        public bool remove(RegistroHistorial registro)
        {
            // There is no try/catch here, so repository exceptions reach the caller; the return
            // value is whatever the repository reports.
            bool result = historialRepository.remove(registro);
            return result;
        }

        /**
         * Crea una nota de crédito
         */
        private bool createNotaCredito(RegistroHistorial registro, string contentXml, string filePdf)
        {
            // Same flow as createFactura, but with the credit-note parser and
            // PdfReportNotaCredito. Terminos is not copied, and only EmpresaEmisor is set on the
            // report besides the document.
            bool result = true;
            try
            {
                XmlNotaCreditoElectronica xmlnotaCredito = new XmlNotaCreditoElectronica();
                NotaCreditoElectronica notaCredito = xmlnotaCredito.createFromXml(contentXml);

                var imagen = new Imagen("resources\\logo.png");
                Imagen imagenSistema = imagenRepository.getSystemImage();

                PdfReportNotaCredito pdfReport = new PdfReportNotaCredito(filePdf, false, false);


                //Agregar al xml
                notaCredito.Receptor.OtrasSenas = registro.OtrasSenas;
                notaCredito.MedioPago = registro.MedioPago;
                notaCredito.Memo = registro.Memo;
                notaCredito.PlazoCredito = registro.PlazoCredito;
                

                pdfReport.EmpresaEmisor = notaCredito.Emisor;
                pdfReport.NotaCredito = notaCredito;

                result = pdfReport.create(configuracionRepository.getConfiguracion(), imagenSistema, imagen, "");

            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine(e.ToString());
            }
            return result;
        }

        /**
      * Crea una nota de débito
      */
        private bool createNotaDebito(RegistroHistorial registro, string contentXml, string filePdf)
        {
            // A debit note is parsed into a FacturaElectronica and rendered by the same PdfReport
            // as invoices, with the same five record fields copied in. On the report side, the
            // only difference from createFactura is IsNotaDebito = true.
            bool result = true;
            try
            {
                XmlNotaDeDebitoCredito xmlNotaDebito = new XmlNotaDeDebitoCredito();
                FacturaElectronica notaDebito = xmlNotaDebito.createFromXml(contentXml);

                var imagen = new Imagen("resources\\logo.png");
                Imagen imagenSistema = imagenRepository.getSystemImage();

                PdfReport pdfReport = new PdfReport(filePdf, false, false);

                //agregar al xml...
                notaDebito.Receptor.OtrasSenas = registro.OtrasSenas;
                notaDebito.Otros.Terminos = registro.Terminos;
                notaDebito.MedioPago = registro.MedioPago;
                notaDebito.Memo = registro.Memo;
                notaDebito.PlazoCredito = registro.PlazoCredito;

                pdfReport.EmpresaEmisor = notaDebito.Emisor;
                pdfReport.EmpresaReceptor = notaDebito.Receptor;
                pdfReport.IsNotaDebito = true;
                pdfReport.Factura = notaDebito;

                result = pdfReport.create(configuracionRepository.getConfiguracion(), imagenSistema, imagen, "");

            }
            catch (Exception e)
            {
                result = false;
                Console.WriteLine(e.ToString());
            }
            return result;
        }

        /**
         * Método encargado de generar el reporte del historial completo
         */
        public bool generarReporteHistorial(IEnumerable<RegistroHistorial> currentFacturas, string path)
        {
            // Exports exactly the list the caller passes, such as one of the query results above,
            // materialized with ToList. The first company from empresaRepository, or null when
            // there is none, goes to the report. true means only that no exception was thrown.
            var result = false;
            try
            {

                var empresa = empresaRepository.Empresas.FirstOrDefault();
                var imagenSistema = imagenRepository.getSystemImage();
                var reporter = new XlsReportHistorial();
                reporter.create(currentFacturas.ToList(), empresa, imagenSistema, path);
                result = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }
            return result;
        }

        /**
        * Envía un correo electrónico al receptor del comprobante
        */
        public void sendAutomaticMail(RegistroHistorial registro)
        {
            // There is no try/catch here, so failures in the configuration lookup, customer lookup
            // or sending propagate to the caller.
            NetMail mail = new NetMail();

            Configuracion configuracion = configuracionRepository.getConfiguracion();
            // Files go to the configured CarpetaFactura, or to the user's desktop when that
            // setting is null or empty.
            String path = !String.IsNullOrEmpty(configuracion.CarpetaFactura) ? configuracion.CarpetaFactura : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            var xmlfile = registro.FacturaXml;
            var xmlResponse = registro.RespuestaXml;
            var body = getBody(registro);
            var subject = String.Format("Respuesta Aceptación documento No. {0} del Proveedor:{1}", registro.NumeroConsecutivo, registro.NombreEmpresaEmisor);


            //Revisar si el cliente tiene un correo electrónico CC
            Customer customer = getCustomer(registro?.CustomerRef ?? "");

            // Both the To address and the CC value are derived through MailsAndCC from the
            // customer's single CorreoElectronico value.
            var addressTo = MailsAndCC.FirstMail(customer.CorreoElectronico);
            var cc = MailsAndCC.SecondsMail(customer.CorreoElectronico);

            // Both XML names are derived from the record's Clave.
            var uniqueName = String.Format("{0}\\{1}.xml", path, registro.Clave);
            // With folder F and Clave K, the files are F\K.xml, F\RespuestaK.xml and F\K.pdf. A
            // later mail for the same record overwrites them.
            var altName = String.Format("{0}\\{1}{2}.xml", path, "Respuesta", registro.Clave);
            var pdfFile = String.Format("{0}\\{1}.{2}", path, registro.Clave, "pdf");

            mail.NameMail = configuracion.NameEmail;
            mail.Subject = subject;

            // The files are written before they are attached. savePdf gets the document XML rather
            // than the response, because it chooses the PDF type from the document's root tag. The
            // booleans from these three calls are not checked, so attachments are added even when
            // a write reports failure.
            saveXml(xmlfile, uniqueName);
            saveXml(xmlResponse, altName);
            savePdf(registro, xmlfile, pdfFile);

            mail.addAttachmentFile(uniqueName);
            mail.addAttachmentFile(altName);
            mail.addAttachmentFile(pdfFile);

            mail.AddressTo = addressTo;
            mail.CC = cc;

            // send's return value is not used here, unlike in sendMail and sendMailRecepcion.
            mail.send(body);
        }


        /**
        * Envía un correo electrónico al receptor del comprobante
        */
        public bool sendMailRecepcion(RegistroHistorial registro, string address, string cc, string pathXml, string pathXmlRespuesta, string subject)
        {
            // Attaches only the two XML files, with no PDF, and uses the reception body. The
            // caller supplies the addresses, subject and paths. Any exception yields false;
            // otherwise the result is mail.send's answer.
            var result = false;
            try
            {
                var xmlfile = registro.FacturaXml;
                var xmlResponse = registro.RespuestaXml;
                Configuracion configuracion = configuracionRepository.getConfiguracion();

                //Obtener el cuerpo del correo electrónico
                var body = getBodyRecepcion(registro);


                NetMail mail = new NetMail();
                mail.NameMail = configuracion.NameEmail;
                mail.Subject = subject;

                saveXml(xmlfile, pathXml);
                saveXml(xmlResponse, pathXmlRespuesta);

                mail.addAttachmentFile(pathXml);
                mail.addAttachmentFile(pathXmlRespuesta);

                mail.AddressTo = address;
                mail.CC = cc;

                result = mail.send(body);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return result;
        }

        /**
        * Envía un correo electrónico al receptor del comprobante
        */
        public bool sendMail(RegistroHistorial registro, string address, string cc, string pathXml, string pathXmlRespuesta, string pathPdf, string subject, string archivosAdjuntos)
        {
            // Works like sendMailRecepcion, plus a PDF built from the document XML and any extra
            // files listed on the record.
            var result = false;
            try
            {
                var xmlfile = registro.FacturaXml;
                var xmlResponse = registro.RespuestaXml;
                Configuracion configuracion = configuracionRepository.getConfiguracion();

                //Obtener el cuerpo del correo electrónico
                var body = getBody(registro);


                NetMail mail = new NetMail();
                mail.NameMail = configuracion.NameEmail;
                mail.Subject = subject;

                saveXml(xmlfile, pathXml);
                saveXml(xmlResponse, pathXmlRespuesta);
                savePdf(registro, xmlfile, pathPdf);

                mail.addAttachmentFile(pathXml);
                mail.addAttachmentFile(pathXmlRespuesta);
                mail.addAttachmentFile(pathPdf);

                //Poder agregar mas de un archivo

                if (!String.IsNullOrEmpty(registro.ArchivosAdjuntos))
                {
                    // ArchivosAdjuntos is split on ';'. For example, 'a.pdf;b.txt' gives two
                    // candidates. Each is attached only when File.Exists finds it, so missing
                    // paths and the empty segment from a trailing ';' are skipped.
                    var list = registro.ArchivosAdjuntos.Split(';').ToList();
                    list.ForEach(r =>
                    {
                        if (File.Exists(r))
                        {
                            mail.addAttachmentFile(r);
                        }
                    });
                }


                mail.AddressTo = address;
                mail.CC = cc;

                result = mail.send(body);

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return result;
        }

        /**
        * Retorna el cuerpo del correo electrónico para recepción
        */
        private string getBodyRecepcion(RegistroHistorial registro)
        {
            // {0} appears twice, so TipoDocumento fills both the opening line and the label before
            // the consecutive number. A type T and number N render 'Envío de T' and 'T: N'.
            var body = "";
            body += "Envío de {0}<br/>Estimado / a  {1}<br/> ";
            body += "Aquí tiene su documento en archivos XML<br/>";
            body += "{0}: {2}<br/>";
            body += "Recibida por: {3}<br/>";
            body += "Monto: {4}<br/>";
            body += "Gracias por hacer negocios con nosotros.<br/>";

            // Total uses the C2 format, so the currency symbol and separators follow the current
            // culture, with two decimals. Null company names fall back to fixed placeholder text.
            var completeBody = string.Format(body, registro.TipoDocumento, registro.NombreEmpresaReceptor ?? "S/R", registro.NumeroConsecutivo, (registro.NombreEmpresaEmisor ?? "S/E"), registro.Total.ToString("C2"));
            return completeBody;
        }

        /**
         * Retorna el cuerpo del correo electrónico
         */
        private string getBody(RegistroHistorial registro)
        {
            // Same template as getBodyRecepcion, except that the attachment line mentions PDF and
            // the company line reads 'Emitida por'.
            var body = "";
            body += "Envío de {0}<br/>Estimado / a  {1}<br/> ";
            body += "Aquí tiene su documento en archivos XML y PDF.<br/>";
            body += "{0}: {2}<br/>";
            body += "Emitida por: {3}<br/>";
            body += "Monto: {4}<br/>";
            body += "Gracias por hacer negocios con nosotros.<br/>";

            var completeBody = string.Format(body, registro.TipoDocumento, registro.NombreEmpresaReceptor ?? "S/R", registro.NumeroConsecutivo, (registro.NombreEmpresaEmisor ?? "S/E"), registro.Total.ToString("C2"));
            return completeBody;
        }


        /**
        * Agrega los archivos adjuntos para el envío de correo electrónico
        */
        private void attachmentFile(NetMail mail, string uniqueName, string altName)
        {
            // Builds two names from one base: 'F\K' becomes 'F\K.pdf' and 'F\K.xml', while altName
            // is used as given.
            mail.addAttachmentFile(uniqueName + ".pdf");
            mail.addAttachmentFile(uniqueName + ".xml");
            mail.addAttachmentFile(altName);
        }


        public bool IsRecepcion { get; set; }
    }
}
