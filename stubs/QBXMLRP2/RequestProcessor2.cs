// Stand-in for QuickBooks Desktop's qbXML request processor (QBXMLRP2Lib.RequestProcessor2 of the
// Interop.QBXMLRP2 COM interop). It answers query requests from a company file: an XML file whose
// root holds InvoiceRet, CreditMemoRet and CustomerRet elements as QuickBooks returns them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace QBXMLRP2Lib
{
    public enum QBXMLRPConnectionType { unknown = 0, localQBD = 1, remoteQBD = 2, localQBDLaunchUI = 3, remoteQBOE = 4 }

    public enum QBFileMode { qbFileOpenSingleUser = 0, qbFileOpenMultiUser = 1, qbFileOpenDoNotCare = 2 }

    public class RequestProcessor2
    {
        private bool conectado;
        private readonly Dictionary<string, XDocument> sesiones = new Dictionary<string, XDocument>();

        public void OpenConnection2(string appID, string appName, QBXMLRPConnectionType connPref)
        {
            this.conectado = true;
        }

        /// <summary>
        /// Opens the company file and returns the session's ticket; like QuickBooks, it fails when
        /// the file cannot be opened.
        /// </summary>
        public string BeginSession(string qbFileName, QBFileMode reqFileMode)
        {
            if (!this.conectado) throw new COMException("No connection open with QuickBooks.");
            if (!System.IO.File.Exists(qbFileName)) throw new COMException("Could not find the QuickBooks company data file: " + qbFileName);
            string ticket = Guid.NewGuid().ToString("B");
            this.sesiones[ticket] = XDocument.Load(qbFileName);
            return ticket;
        }

        /// <summary>
        /// Answers every XxxQueryRq of the request with an XxxQueryRs holding the company's XxxRet
        /// elements that pass the request's filters: TxnDateRangeFilter, FullName.
        /// Line items come only with IncludeLineItems true and custom fields (DataExtRet) only with
        /// an OwnerID, as QuickBooks does.
        /// </summary>
        public string ProcessRequest(string ticket, string inputRequest)
        {
            XDocument compania;
            if (!this.sesiones.TryGetValue(ticket ?? "", out compania)) throw new COMException("Invalid ticket.");
            var respuestas = new XElement("QBXMLMsgsRs");
            foreach (var rq in XDocument.Parse(inputRequest).Root.Element("QBXMLMsgsRq").Elements())
            {
                string tipo = rq.Name.LocalName.Replace("QueryRq", "");
                var rets = compania.Root.Elements(tipo + "Ret").Select(r => new XElement(r)).ToList();
                var rango = rq.Element("TxnDateRangeFilter");
                if (rango != null)
                {
                    string desde = (string)rango.Element("FromTxnDate") ?? "0000", hasta = (string)rango.Element("ToTxnDate") ?? "9999";
                    rets = rets.Where(r => string.CompareOrdinal((string)r.Element("TxnDate"), desde) >= 0
                        && string.CompareOrdinal((string)r.Element("TxnDate"), hasta) <= 0).ToList();
                }
                var nombres = rq.Elements("FullName").Select(e => e.Value).ToList();
                if (nombres.Count > 0) rets = rets.Where(r => nombres.Contains((string)r.Element("FullName"))).ToList();
                if ((string)rq.Element("IncludeLineItems") != "true")
                    rets.SelectMany(r => r.Elements().Where(e => e.Name.LocalName.EndsWith("LineRet"))).ToList().ForEach(e => e.Remove());
                if (rq.Element("OwnerID") == null)
                    rets.SelectMany(r => r.Elements("DataExtRet")).ToList().ForEach(e => e.Remove());
                bool hay = rets.Count > 0;
                respuestas.Add(new XElement(tipo + "QueryRs",
                    new XAttribute("requestID", (string)rq.Attribute("requestID") ?? ""),
                    new XAttribute("statusCode", hay ? "0" : "1"),
                    new XAttribute("statusSeverity", "Info"),
                    new XAttribute("statusMessage", hay ? "Status OK" : "A query request did not find a matching object in QuickBooks"),
                    rets));
            }
            return new XDeclaration("1.0", null, null) + Environment.NewLine + new XElement("QBXML", respuestas);
        }

        public void EndSession(string ticket)
        {
            this.sesiones.Remove(ticket);
        }

        public void CloseConnection()
        {
            this.conectado = false;
        }
    }
}
