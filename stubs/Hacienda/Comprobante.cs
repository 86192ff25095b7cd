// Stand-in for the Ministerio de Hacienda's identity server and reception API: a received document, the
// checks that decide "aceptado" or "rechazado" (XML signature, Clave, issuer against the API user name)
// and the MensajeHacienda answer built from it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Hacienda
{
    public class Comprobante
    {
        const string NsMensajeHacienda = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.2/mensajeHacienda";
        const string RsaSha256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        public string Clave, Fecha, Estado, Detalle;
        public byte[] RespuestaXml;

        public static Comprobante Recibir(string clave, string fecha, JObject emisor, JObject receptor, byte[] xml, string usuarioToken)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (var ms = new MemoryStream(xml))
            using (var reader = XmlReader.Create(ms, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                doc.Load(reader);
            XmlElement raiz = doc.DocumentElement;
            bool mensajeReceptor = raiz.LocalName == "MensajeReceptor";

            string motivo = verificarFirma(doc);
            if (motivo == null && texto(raiz, "Clave") != clave)
                motivo = "La clave del comprobante electrónico no coincide con la clave enviada";
            if (motivo == null)
            {
                string emisorDoc = mensajeReceptor ? texto(raiz, "NumeroCedulaReceptor") : texto(raiz, "Emisor", "Identificacion", "Numero");
                if (emisorDoc == null || digitos(emisorDoc) == "" || digitos(emisorDoc) != digitosUsuario(usuarioToken))
                    motivo = "La identificación del emisor del comprobante electrónico no corresponde al usuario que lo envía";
            }

            // The verdict is final at reception: Estado is already aceptado or rechazado when
            // stored, whereas the real reception API can first report recibido or procesando while
            // it works. Only the signature, Clave and issuer are checked here, not the schema and
            // content validations the real service applies, so a document accepted by this stub
            // may still be rejected there.
            var c = new Comprobante
            {
                Clave = clave,
                Fecha = string.IsNullOrEmpty(fecha) ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") : fecha,
                Estado = motivo == null ? "aceptado" : "rechazado",
                Detalle = motivo ?? "Aceptado"
            };
            c.RespuestaXml = mensajeHacienda(raiz, mensajeReceptor, c, emisor, receptor);
            return c;
        }

        // Verifies the enveloped ds:Signature (child of the root) with the certificate in its KeyInfo.
        // Returns null when valid, or the reason it is not.
        static string verificarFirma(XmlDocument doc)
        {
            XmlElement firma = doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
            if (firma == null) return "El comprobante electrónico no está firmado";
            try
            {
                var sx = new SignedXmlPorId(doc);
                sx.LoadXml(firma);
                if (sx.SignedInfo.SignatureMethod != RsaSha256)
                    return "La firma del comprobante electrónico no usa RSA-SHA256";
                var referencias = sx.SignedInfo.References.OfType<Reference>().ToList();
                if (!referencias.Any(r => r.Uri == "" && Enumerable.Range(0, r.TransformChain.Count).Any(i => r.TransformChain[i] is XmlDsigEnvelopedSignatureTransform)))
                    return "La firma del comprobante electrónico no cubre el documento completo";
                if (!referencias.Any(r => r.Uri != null && r.Uri.StartsWith("#") && sx.Elemento(r.Uri.Substring(1))?.LocalName == "SignedProperties"))
                    return "La firma del comprobante electrónico no es XAdES (falta la referencia a SignedProperties)";
                X509Certificate2 cert = sx.KeyInfo.OfType<KeyInfoX509Data>()
                    .SelectMany(d => d.Certificates == null ? new X509Certificate2[0] : d.Certificates.OfType<X509Certificate2>()).FirstOrDefault();
                if (cert == null) return "La firma del comprobante electrónico no incluye el certificado";
                if (!sx.CheckSignature(cert, true)) return "La firma del comprobante electrónico no es válida";
                return null;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is XmlException || ex is InvalidOperationException)
            {
                Console.WriteLine("  firma: " + ex.Message);
                return "La firma del comprobante electrónico no es válida";
            }
        }

        // Resolves "#id" references by an Id/ID/id attribute anywhere in the document, including the
        // XAdES SignedProperties inside the signature's ds:Object; an id found twice resolves to nothing.
        class SignedXmlPorId : SignedXml
        {
            readonly XmlDocument doc;
            public SignedXmlPorId(XmlDocument doc) : base(doc) { this.doc = doc; }
            public XmlElement Elemento(string id) { return GetIdElement(doc, id); }
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                var encontrados = (document ?? doc).SelectNodes("//*").OfType<XmlElement>()
                    .Where(e => e.GetAttribute("Id") == idValue || e.GetAttribute("ID") == idValue || e.GetAttribute("id") == idValue)
                    .Take(2).ToList();
                return encontrados.Count == 1 ? encontrados[0] : null;
            }
        }

        static byte[] mensajeHacienda(XmlElement raiz, bool mensajeReceptor, Comprobante c, JObject emisor, JObject receptor)
        {
            XNamespace ns = NsMensajeHacienda;
            string nombreEmisor, tipoEmisor, cedulaEmisor, nombreReceptor, tipoReceptor, cedulaReceptor, impuesto, total;
            if (mensajeReceptor)
            {
                nombreEmisor = nombreReceptor = null;
                tipoEmisor = texto(raiz, "TipoIdentificacionEmisor");
                cedulaEmisor = texto(raiz, "NumeroCedulaEmisor");
                tipoReceptor = texto(raiz, "TipoIdentificacionReceptor");
                cedulaReceptor = texto(raiz, "NumeroCedulaReceptor");
                impuesto = texto(raiz, "MontoTotalImpuesto");
                total = texto(raiz, "TotalFactura");
            }
            else
            {
                nombreEmisor = texto(raiz, "Emisor", "Nombre");
                tipoEmisor = texto(raiz, "Emisor", "Identificacion", "Tipo");
                cedulaEmisor = texto(raiz, "Emisor", "Identificacion", "Numero");
                nombreReceptor = texto(raiz, "Receptor", "Nombre");
                tipoReceptor = texto(raiz, "Receptor", "Identificacion", "Tipo");
                cedulaReceptor = texto(raiz, "Receptor", "Identificacion", "Numero") ?? texto(raiz, "Receptor", "IdentificacionExtranjero");
                impuesto = texto(raiz, "ResumenFactura", "TotalImpuesto");
                total = texto(raiz, "ResumenFactura", "TotalComprobante");
            }
            // What the document does not carry comes from the request's emisor / receptor.
            tipoEmisor = tipoEmisor ?? (emisor?["tipoIdentificacion"] as JValue)?.Value as string;
            cedulaEmisor = cedulaEmisor ?? (emisor?["numeroIdentificacion"] as JValue)?.Value as string;
            tipoReceptor = tipoReceptor ?? (receptor?["tipoIdentificacion"] as JValue)?.Value as string;
            cedulaReceptor = cedulaReceptor ?? (receptor?["numeroIdentificacion"] as JValue)?.Value as string;

            Func<string, string, XElement> el = (n, v) => string.IsNullOrEmpty(v) ? null : new XElement(ns + n, v);
            var x = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement(ns + "MensajeHacienda",
                el("Clave", c.Clave), el("NombreEmisor", nombreEmisor), el("TipoIdentificacionEmisor", tipoEmisor),
                el("NumeroCedulaEmisor", cedulaEmisor), el("NombreReceptor", nombreReceptor),
                el("TipoIdentificacionReceptor", tipoReceptor), el("NumeroCedulaReceptor", cedulaReceptor),
                el("Mensaje", c.Estado == "aceptado" ? "1" : "3"), el("DetalleMensaje", c.Detalle),
                el("MontoTotalImpuesto", impuesto ?? "0"), el("TotalFactura", total ?? "0")));
            using (var ms = new MemoryStream())
            {
                using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    x.Save(w);
                return ms.ToArray();
            }
        }

        // Text of the element reached from e by child local names (any namespace), or null.
        static string texto(XmlElement e, params string[] ruta)
        {
            foreach (string nombre in ruta)
            {
                e = e?.ChildNodes.OfType<XmlElement>().FirstOrDefault(h => h.LocalName == nombre);
                if (e == null) return null;
            }
            return e.InnerText.Trim();
        }

        static string digitos(string s) { return new string(s.Where(char.IsDigit).ToArray()).TrimStart('0'); }

        // "cpj-3-101-123456@stag.comprobanteselectronicos.go.cr" -> "3101123456" (leading zeros dropped).
        static string digitosUsuario(string usuario)
        {
            string local = usuario.Split('@')[0];
            if (local.StartsWith("cpj-", StringComparison.OrdinalIgnoreCase) || local.StartsWith("cpf-", StringComparison.OrdinalIgnoreCase))
                local = local.Substring(4);
            return digitos(local);
        }
    }
}
