/*
 * Reads received electronic invoice XML files into MensajeReceptor objects, checks them against
 * the configured company and the history of already processed documents, and sends them through
 * IMensajeReceptorServices. A caller normally runs extractDocuments, then isValid for each
 * message, then send. send repeats the history check itself, and before calling the service it
 * numbers the message with an AlgoritmoClave built from the refreshed company. Failures in reading
 * or sending are written to the console and surface as null results rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Model.Abstract;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using System.Threading.Tasks;

namespace ViewDesktop.Controller
{
    public class ControllerRecepcionDocumentos
    {
        IRegistroHistorialRepository historial;
        IMensajeReceptorServices services;
        IConfiguracionRepository configuracionRepository;
        IEmpresaCRRepository empresaRepository;

        public ControllerRecepcionDocumentos(IRegistroHistorialRepository historial, IMensajeReceptorServices services, IConfiguracionRepository configuracionRepository, IEmpresaCRRepository empresaRepository)
        {
            this.historial = historial;
            this.services = services;
            this.configuracionRepository = configuracionRepository;
            this.empresaRepository = empresaRepository;
        }

        /// <summary>
        /// Keeps one entry per path in the same order; a file that fails to parse adds a null entry
        /// instead of being skipped, which is why isValid handles null.
        /// </summary>
        public List<MensajeReceptor> extractDocuments(List<string> pathsFiles)
        {
            List<MensajeReceptor> list = new List<MensajeReceptor>();
            foreach(string path in pathsFiles)
            {
                MensajeReceptor currentMensaje = extractDocument(path);
                list.Add(currentMensaje);
            }
            return list;
        }

        public MensajeReceptor extractDocument(string path)
        {
            MensajeReceptor mensajeReceptor = new MensajeReceptor();
            try
            {
                XmlDocument oXml = new XmlDocument();
                XmlNamespaceManager oXmlNsMgr = new XmlNamespaceManager(oXml.NameTable);
                oXml.Load(path);
                // If the first child's text mentions version or encoding, it is treated as the XML
                // declaration and the second child is taken as the document root; that root's
                // element name becomes TipoDocumento.
                XmlNode node = oXml.FirstChild;
                if (node.InnerText.Contains("version") || node.InnerText.Contains("encoding"))
                {
                    node = oXml.ChildNodes[1];
                }
                mensajeReceptor.TipoDocumento = node.Name;

                    if (node.Attributes != null)
                {
                    // The root's default namespace is bound to the prefix "ns" used by every XPath
                    // below; without an xmlns attribute the prefix stays unbound, SelectSingleNode
                    // throws, and the catch turns the read into a null result.
                    XmlAttribute attribute = node.Attributes["xmlns"];
                    if (attribute != null)
                    {
                        oXmlNsMgr.AddNamespace("ns", attribute.Value);
                    }
                }
                
                decimal totalImpuesto, totalComprobante;
                DateTime fechaEmision;
                string totalImpuestoString, totalComprobanteString, fechaEmisionString;
                totalImpuesto = totalComprobante = 0;
                fechaEmision = DateTime.Now;
                // Missing nodes fall back to "0" for amounts and the current time for the date,
                // and text fields fall back to empty strings, so absent elements do not fail the
                // read.
                totalImpuestoString = oXml.SelectSingleNode("//ns:ResumenFactura/ns:TotalImpuesto", oXmlNsMgr)?.InnerText ?? "0";
                totalComprobanteString = oXml.SelectSingleNode("//ns:ResumenFactura/ns:TotalComprobante", oXmlNsMgr)?.InnerText ?? "0";
                fechaEmisionString = oXml.SelectSingleNode("//ns:FechaEmision", oXmlNsMgr)?.InnerText ?? DateTime.Now.ToString();
                mensajeReceptor.Clave = oXml.SelectSingleNode("//ns:Clave", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.NumeroConsecutivoEmisor = oXml.SelectSingleNode("//ns:NumeroConsecutivo", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.NombreEmisor = oXml.SelectSingleNode("//ns:Emisor/ns:Nombre", oXmlNsMgr)?.InnerText ?? "";
                // Identification lookups under Emisor and Receptor use a descendant step, so
                // Numero and Tipo are found at any depth, while the names use a direct child step.
                mensajeReceptor.CedulaEmisor = oXml.SelectSingleNode("//ns:Emisor//ns:Numero", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.TipoIdentificacionEmisor = oXml.SelectSingleNode("//ns:Emisor//ns:Tipo", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.CedulaReceptor = oXml.SelectSingleNode("//ns:Receptor//ns:Numero", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.NombreReceptor = oXml.SelectSingleNode("//ns:Receptor/ns:Nombre", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.CorreoElectronicoReceptor = oXml.SelectSingleNode("//ns:Receptor//ns:CorreoElectronico", oXmlNsMgr)?.InnerText ?? "";
                mensajeReceptor.Mensaje = 1;
                // A failed TryParse sets its out value to the default, DateTime.MinValue for the
                // date or 0 for an amount, replacing the values assigned above.
                DateTime.TryParse(fechaEmisionString,out fechaEmision);
                // Amounts are parsed with the invariant culture and NumberStyles.Any, so
                // "1,234.50" yields 1234.50 whatever the machine's locale.
                decimal.TryParse(totalImpuestoString,System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture, out totalImpuesto);
                decimal.TryParse(totalComprobanteString, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out totalComprobante);

                mensajeReceptor.FechaEmision = fechaEmision;
                mensajeReceptor.MontoTotalImpuestos = totalImpuesto;
                mensajeReceptor.Total = totalComprobante;
                // The receptor consecutive number stays empty until send assigns it.
                mensajeReceptor.NumeroConsecutivoReceptor = "";
            }
            catch (Exception e)
            {
                Console.WriteLine(string.Format("Ex: {0}", e));
                // A file that is not a readable electronic document gives no message.
                mensajeReceptor = null;
            }
            return mensajeReceptor;
        }

        /// <summary>
        /// A null message returns at once with the read error. Otherwise both checks run and each
        /// failure overwrites error, so a document with a different cédula that is also in the
        /// history reports only the history message.
        /// </summary>
        public bool isValid(MensajeReceptor mensajeReceptor, out string error) {
            bool valid = true;
            Empresa empresa = empresaRepository.Empresas.FirstOrDefault();
            error = "";
            if(mensajeReceptor == null)
            {
                error = "Error al leer documento.";
                return false;
            }
            // string.Equals is ordinal and case-sensitive, so any difference in spacing or
            // formatting of the identification rejects the document.
            if (!string.Equals(mensajeReceptor.CedulaReceptor, empresa.Numero)) {
                error = "El documento no puede ser aceptado por que la cédula es diferenta a la definida en el sistema.";
                valid = false;
            }
            if (historial.exist(mensajeReceptor.Clave, mensajeReceptor.CedulaEmisor)) {
                error = "El documento ya fue validado previamente, no se puede volver a enviar.";
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Returns null when the document is already in the history or when any step throws.
        /// Otherwise the generated consecutive number is written onto the message before the
        /// service call, so the service always receives a numbered message.
        /// </summary>
        public async Task<RegistroHistorial> send(MensajeReceptor mensajeReceptor)
        {
            RegistroHistorial registro = null;
            try
            {
                if (isValidForSend(mensajeReceptor))
                {
                    Empresa empresa = getEmpresaEmisor();
                    AlgoritmoClave algoritmo = new AlgoritmoClave(empresa);
                    FacturaNumerosGenerados numeros = algoritmo.createNumeros(mensajeReceptor);
                    mensajeReceptor.NumeroConsecutivoReceptor = numeros.NumeroConsecutivo;
                    registro = await services.Consultar(mensajeReceptor);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex);
            }
            return registro;
        }

        /// <summary>
        /// Each message is sent in list order by blocking on its task, and null results from
        /// rejected or failed sends are dropped, so the returned list can be shorter than the
        /// input.
        /// </summary>
        public List<RegistroHistorial> send(List<MensajeReceptor> mensajes)
        {
            return mensajes.Select(m => send(m).Result).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Callers read service failures from here after send, since send itself only returns null.
        /// </summary>
        public string getLogErrores() {
            return services.LogErrores;
        }

        /// <summary>
        /// send builds its AlgoritmoClave from this result, so numbering depends on whichever
        /// Empresa the repository yields first.
        /// </summary>
        public Empresa getEmpresaEmisor() {
            Empresa empresa = empresaRepository.Empresas.FirstOrDefault();
            // The stored sequences are read before numbering.
            empresaRepository.refresh(empresa);
            return empresa;
        }

        private bool isValidForSend(MensajeReceptor receptor) {
            bool exists = historial.exist(receptor.Clave, receptor.CedulaEmisor);
            return !exists;
        }
    }
}
