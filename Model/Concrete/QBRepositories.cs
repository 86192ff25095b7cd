/*
 * Customers, invoices and credit memos are read from QuickBooks Desktop through qbXML. Each
 * repository builds a query element, and QBConexion.consultar sends it in one connection and
 * session. The Ret elements that come back are mapped onto entities through QBConexion's helpers
 * for references, custom fields, numbers, currency and lines. A failure in any step is written to
 * the console and becomes null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Model.Abstract;
using Model.Entities;
using QBXMLRP2Lib;

namespace Model.Concrete
{
    public class QBCustomerRepository : ICustomerRepository
    {
        // El cliente se busca por el FullName que llevan las facturas y notas de credito en CustomerRef.
        public Customer getCustomerBy(string customerRef)
        {
            try
            {
                // The first customer with this FullName is used; none gives null.
                var c = QBConexion.consultar(new XElement("CustomerQueryRq", new XElement("FullName", customerRef))).FirstOrDefault();
                if (c == null) return null;
                // All non-empty values of the billing address's children are joined in document
                // order: Addr1 "A", an empty City and Country "B" give "A, B".
                var direccion = c.Element("BillAddress")?.Elements().Select(e => e.Value).Where(v => v != "");
                return new Customer
                {
                    Nombre = (string)c.Element("CompanyName") ?? (string)c.Element("FullName"),
                    AccountNo = (string)c.Element("AccountNumber"),
                    OtrasSenas = direccion == null ? "" : string.Join(", ", direccion),
                    CorreoElectronico = (string)c.Element("Email"),
                    CustomerType = (string)c.Element("CustomerTypeRef")?.Element("FullName")
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return null;
            }
        }
    }

    public class QBInvoiceRepository : IInvoiceRepository
    {
        public IEnumerable<Invoice> InvoicesByDate(DateTime from, DateTime to)
        {
            try
            {
                // ToList runs the mapping inside the try. Without it, the lazy Select would throw
                // its errors later, outside this catch.
                return QBConexion.consultar(QBConexion.consultaPorFecha("InvoiceQueryRq", from, to)).Select(i => new Invoice
                {
                    TxnID = (string)i.Element("TxnID"),
                    TxnDate = (DateTime)i.Element("TxnDate"),
                    RefNumber = (string)i.Element("RefNumber"),
                    CustomerRef = QBConexion.nombre(i, "CustomerRef"),
                    Template = QBConexion.nombre(i, "TemplateRef"),
                    Terminos = QBConexion.nombre(i, "TermsRef"),
                    TipoId = QBConexion.campo(i, "Tipo Id"),
                    MedioPago = QBConexion.campo(i, "Medio Pago"),
                    Items = QBConexion.lineas(i, "InvoiceLineRet"),
                    Moneda = QBConexion.moneda(i),
                    TipoCambio = QBConexion.numero(i, "ExchangeRate", 1),
                    Memo = (string)i.Element("Memo"),
                    NoProveedor = QBConexion.campo(i, "No Proveedor"),
                    OrdenCompra = QBConexion.campo(i, "Orden Compra"),
                    ShipMethod = QBConexion.nombre(i, "ShipMethodRef"),
                    NoRecibo = QBConexion.campo(i, "No Recibo"),
                    FechaRecepcion = QBConexion.campo(i, "Fecha Recepcion"),
                    FechaOrdenCompra = QBConexion.campo(i, "Fecha Orden Compra")
                }).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<Invoice>();
            }
        }
    }

    public class QBCreditMemoRepository : ICreditMemoRepository
    {
        public IEnumerable<CreditMemo> CreditMemoByDate(DateTime from, DateTime to)
        {
            try
            {
                // Credit memos map like invoices. They also take the tax total, 0 when it is
                // absent, and have no template or purchase-order fields.
                return QBConexion.consultar(QBConexion.consultaPorFecha("CreditMemoQueryRq", from, to)).Select(c => new CreditMemo
                {
                    TxnID = (string)c.Element("TxnID"),
                    TxnDate = (DateTime)c.Element("TxnDate"),
                    RefNumber = (string)c.Element("RefNumber"),
                    CustomerRef = QBConexion.nombre(c, "CustomerRef"),
                    Terminos = QBConexion.nombre(c, "TermsRef"),
                    TipoId = QBConexion.campo(c, "Tipo Id"),
                    MedioPago = QBConexion.campo(c, "Medio Pago"),
                    Moneda = QBConexion.moneda(c),
                    Memo = (string)c.Element("Memo"),
                    Iva = QBConexion.numero(c, "SalesTaxTotal", 0),
                    TipoCambio = QBConexion.numero(c, "ExchangeRate", 1),
                    Items = QBConexion.lineas(c, "CreditMemoLineRet")
                }).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<CreditMemo>();
            }
        }
    }

    public static class AdapterCreditMemoToInvoice
    {
        // La nota de credito se muestra con el proceso de factura: la factura lleva sus datos.
        public static Invoice convert(CreditMemo creditMemo)
        {
            // Iva is not carried over. Invoice-only fields such as Template, ShipMethod and the
            // purchase-order fields stay unset. Items is the same list object, not a copy.
            return new Invoice
            {
                TxnID = creditMemo.TxnID,
                TxnDate = creditMemo.TxnDate,
                RefNumber = creditMemo.RefNumber,
                CustomerRef = creditMemo.CustomerRef,
                Terminos = creditMemo.Terminos,
                TipoId = creditMemo.TipoId,
                MedioPago = creditMemo.MedioPago,
                Items = creditMemo.Items,
                Moneda = creditMemo.Moneda,
                TipoCambio = creditMemo.TipoCambio,
                Memo = creditMemo.Memo
            };
        }
    }

    /// <summary>
    /// The qbXML conversation with QuickBooks (open, begin a session on the company file that
    /// App.config's QBCompanyFile names - empty for the company open in QuickBooks -, process,
    /// end, close) and the reading of its answer.
    /// </summary>
    internal static class QBConexion
    {
        /// <summary>
        /// Only these two names are mapped; any other name, or none, becomes CRC in moneda.
        /// </summary>
        private static readonly Dictionary<string, string> monedas = new Dictionary<string, string> { { "US Dollar", "USD" }, { "Euro", "EUR" } };

        // Devuelve los elementos XxxRet de la respuesta; un error de QuickBooks se escribe y da una lista vacia.
        public static List<XElement> consultar(XElement consulta)
        {
            // The request wraps the single query and tells QuickBooks to stop at its first error.
            var solicitud = new XDocument(new XProcessingInstruction("qbxml", "version=\"13.0\""),
                new XElement("QBXML", new XElement("QBXMLMsgsRq", new XAttribute("onError", "stopOnError"), consulta)));
            string archivo = ConfigurationManager.AppSettings["QBCompanyFile"] ?? "";
            // A relative name is resolved against the program's folder. An empty name stays empty
            // for BeginSession.
            if (archivo != "") archivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, archivo);
            var procesador = new RequestProcessor2();
            string ticket = null;
            try
            {
                // Connects to the local desktop QuickBooks under this application name.
                procesador.OpenConnection2("", "Facturacion Electronica", QBXMLRPConnectionType.localQBD);
                // qbFileOpenDoNotCare opens the file in whatever mode it can.
                ticket = procesador.BeginSession(archivo, QBFileMode.qbFileOpenDoNotCare);
                // XDocument.ToString omits the XML declaration, so one is prepended. Only the
                // first response element is read, matching the single query sent.
                var rs = XDocument.Parse(procesador.ProcessRequest(ticket, "<?xml version=\"1.0\"?>" + solicitud)).Root.Element("QBXMLMsgsRs").Elements().First();
                // Only severity "Error" is written out; warnings pass silently. The response's
                // child elements are returned either way.
                if ((string)rs.Attribute("statusSeverity") == "Error") Console.WriteLine("Error QuickBooks: " + (string)rs.Attribute("statusMessage"));
                return rs.Elements().ToList();
            }
            finally
            {
                // EndSession is called only when BeginSession returned a ticket. The connection is
                // closed in every case.
                if (ticket != null) procesador.EndSession(ticket);
                procesador.CloseConnection();
            }
        }

        // OwnerID 0 pide los campos personalizados (DataExtRet).
        public static XElement consultaPorFecha(string tipo, DateTime from, DateTime to)
        {
            // Dates are sent as days only, and the custom fields come back as DataExtRet elements
            // on each Ret.
            return new XElement(tipo,
                new XElement("TxnDateRangeFilter",
                    new XElement("FromTxnDate", from.ToString("yyyy-MM-dd")),
                    new XElement("ToTxnDate", to.ToString("yyyy-MM-dd"))),
                new XElement("IncludeLineItems", "true"),
                new XElement("OwnerID", "0"));
        }

        public static string nombre(XElement ret, string referencia)
        {
            // References carry a FullName child. The result is null when the reference or its name
            // is absent.
            return (string)ret.Element(referencia)?.Element("FullName");
        }

        public static string campo(XElement ret, string nombreCampo)
        {
            // The first DataExtRet with exactly this name wins. Its value is null when no field
            // matches.
            return (string)ret.Elements("DataExtRet").FirstOrDefault(d => (string)d.Element("DataExtName") == nombreCampo)?.Element("DataExtValue");
        }

        public static decimal numero(XElement ret, string elemento, decimal defecto)
        {
            var e = ret.Element(elemento);
            // The value is parsed as invariant, so "1.5" is 1.5. A malformed number throws up to
            // the repository's catch.
            return e == null ? defecto : decimal.Parse(e.Value, CultureInfo.InvariantCulture);
        }

        // El nombre de la moneda de QuickBooks pasa a su codigo ISO; sin moneda (o el colon) es CRC.
        public static string moneda(XElement ret)
        {
            string codigo;
            // "Euro" gives EUR. Any other name, or no CurrencyRef, gives CRC.
            return monedas.TryGetValue(nombre(ret, "CurrencyRef") ?? "", out codigo) ? codigo : "CRC";
        }

        // Una linea de descuento es la de importe negativo (un item de descuento de QuickBooks).
        public static List<InvoiceItem> lineas(XElement ret, string elemento)
        {
            return ret.Elements(elemento).Select(l => new InvoiceItem
            {
                Concepto = (string)l.Element("Desc") ?? nombre(l, "ItemRef"),
                Unidad = (string)l.Element("UnitOfMeasure") ?? "",
                Cantidad = numero(l, "Quantity", 1),
                PrecioUnitario = numero(l, "Rate", 0),
                Importe = numero(l, "Amount", 0),
                SalesTaxCode = nombre(l, "SalesTaxCodeRef") ?? "",
                IsDescuento = numero(l, "Amount", 0) < 0
            }).ToList();
        }
    }
}
