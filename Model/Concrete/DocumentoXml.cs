/*
 * crear serializes an entity with XmlSerializer into an XDocument and then edits the tree: it
 * renames the root, appends the receiver's OtrasSenas and pads or rounds leaf values. leer undoes
 * the rename so that XmlSerializer finds the entity's root again. crearMensajeReceptor builds the
 * receiver message element by element and passes it to firmar. firmar builds the XAdES
 * QualifyingProperties and signs through the nested FirmaXades, which resolves the
 * SignedProperties reference before that node is in the document. It then appends the ds:Signature
 * to the root.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Model.Entities;

namespace Model.Concrete
{
    /// <summary>
    /// The authority's 4.2 XML documents: written from and read into the entities, and signed
    /// XAdES-EPES with the company's .p12 certificate. The documents are indented and kept with their
    /// whitespace, so writing them again (XmlWriter or ToString) leaves the signature valid.
    /// </summary>
    public static class DocumentoXml
    {
        /// <summary>
        /// Callers pass one of these as ns. The serializer writes it as the default namespace, and
        /// crear and leer use it for the root's name.
        /// </summary>
        public const string NsFactura = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.2/facturaElectronica";
        public const string NsNotaDebito = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.2/notaDebitoElectronica";
        public const string NsNotaCredito = "https://cdn.comprobanteselectronicos.go.cr/xml-schemas/v4.2/notaCreditoElectronica";
        public const string NsMensajeReceptor = "https://tribunet.hacienda.go.cr/docs/esquemas/2017/v4.2/mensajeReceptor";
        private const string NsXades = "http://uri.etsi.org/01903/v1.3.2#";
        /// <summary>
        /// Politica becomes SigPolicyId's Identifier. HashPolitica is written unchanged as the
        /// SigPolicyHash DigestValue; nothing here computes it from Politica.
        /// </summary>
        private const string Politica = "https://www.hacienda.go.cr/ATV/ComprobanteElectronico/docs/esquemas/2016/v4.2/ResolucionComprobantesElectronicosDGT-R-48-2016_4.2.pdf";
        private const string HashPolitica = "DWxin1xWOeI8OuWQXazh4VjLWAaCLAA954em7DMh0h8=";

        /// <summary>
        /// The document under the root and namespace given (the debit note is a FacturaElectronica
        /// under its own root), with the receiver's OtrasSenas inside its Ubicacion, codes of two
        /// digits and amounts of at most 5 decimals (3 in Cantidad), as the schema wants.
        /// </summary>
        public static XDocument crear<T>(T documento, string raiz, string ns, string otrasSenasReceptor)
        {
            XDocument xml = new XDocument();
            using (XmlWriter writer = xml.CreateWriter())
            {
                // With only an empty-prefix mapping, the serializer writes ns as the default
                // namespace and adds no xsi or xsd declarations.
                var sinPrefijos = new XmlSerializerNamespaces();
                sinPrefijos.Add("", ns);
                new XmlSerializer(typeof(T), ns).Serialize(writer, documento, sinPrefijos);
            }
            // The serializer names the root after T or its XmlRoot. Renaming it afterwards lets
            // one entity type appear under another root.
            xml.Root.Name = XName.Get(raiz, ns);
            // If there is no Receptor or no Ubicacion, nothing is added. A null otrasSenasReceptor
            // still gives an empty OtrasSenas element, appended as Ubicacion's last child.
            xml.Root.Element(XName.Get("Receptor", ns))?.Element(XName.Get("Ubicacion", ns))?.Add(new XElement(XName.Get("OtrasSenas", ns), otrasSenasReceptor ?? ""));
            // Only leaf elements are visited, so containers such as Impuesto are never rewritten.
            foreach (XElement e in xml.Root.Descendants().Where(e => !e.HasElements))
            {
                string nombre = e.Name.LocalName;
                decimal monto;
                if (nombre == "Canton" || nombre == "Distrito" || nombre == "Barrio" || (nombre == "Codigo" && e.Parent.Name.LocalName == "Impuesto"))
                {
                    // PadLeft only widens, so "1" becomes "01" and "101" stays "101".
                    e.Value = e.Value.PadLeft(2, '0');
                }
                else if (nombre != "Detalle" && e.Value.Contains(".") && decimal.TryParse(e.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out monto))
                {
                    // Math.Round rounds midpoints to the even digit. "0.1234567" becomes 0.12346,
                    // "0.123465" becomes 0.12346, and a Cantidad of "2.12345" becomes 2.123.
                    e.Value = Math.Round(monto, nombre == "Cantidad" ? 3 : 5).ToString(CultureInfo.InvariantCulture);
                }
            }
            // Re-parsing with PreserveWhitespace turns the writer's indentation into text nodes,
            // which later serializations write back unchanged.
            return XDocument.Parse(xml.ToString(), LoadOptions.PreserveWhitespace);
        }

        /// <summary>
        /// The document read back under the entity's own root. Null when it cannot be read.
        /// </summary>
        public static T leer<T>(string contenido, string ns) where T : class
        {
            try
            {
                XDocument xml = XDocument.Parse(contenido);
                // XmlSerializer only accepts a root named after T in ns, so whatever root the file
                // has, such as a debit note's, is renamed first.
                xml.Root.Name = XName.Get(typeof(T).Name, ns);
                using (XmlReader reader = xml.CreateReader())
                {
                    // A namespace other than ns also makes Deserialize throw, which ends in the
                    // null below.
                    return (T)new XmlSerializer(typeof(T), ns).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // Malformed or empty content, a missing root and an unknown namespace all end
                // here: the error goes to the console and the caller gets null.
                Console.WriteLine($"Error: {ex}");
                return null;
            }
        }

        /// <summary>
        /// The receiver's message (MensajeReceptor 4.2) for a supplier's document, signed with the
        /// company's certificate.
        /// </summary>
        public static XDocument crearMensajeReceptor(MensajeReceptor mensaje, Empresa empresa)
        {
            XNamespace ns = NsMensajeReceptor;
            // Mensaje 1, 2 and 3 index this array. Any other value throws
            // IndexOutOfRangeException, which nothing here catches.
            string[] detalles = { "Aceptado", "Aceptado Parcialmente", "Rechazado" };
            XDocument xml = new XDocument(new XElement(ns + "MensajeReceptor",
                new XElement(ns + "Clave", mensaje.Clave),
                new XElement(ns + "NumeroCedulaEmisor", mensaje.CedulaEmisor),
                new XElement(ns + "FechaEmisionDoc", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                new XElement(ns + "Mensaje", mensaje.Mensaje),
                new XElement(ns + "DetalleMensaje", detalles[mensaje.Mensaje - 1]),
                new XElement(ns + "MontoTotalImpuesto", mensaje.MontoTotalImpuestos.ToString("0.00000", CultureInfo.InvariantCulture)),
                new XElement(ns + "TotalFactura", mensaje.Total.ToString("0.00000", CultureInfo.InvariantCulture)),
                new XElement(ns + "NumeroCedulaReceptor", mensaje.CedulaReceptor),
                new XElement(ns + "NumeroConsecutivoReceptor", mensaje.NumeroConsecutivoReceptor)));
            return firmar(XDocument.Parse(xml.ToString(), LoadOptions.PreserveWhitespace), empresa);
        }

        /// <summary>
        /// Signs the document XAdES-EPES: an enveloped RSA-SHA256 signature over the document and the
        /// signed properties (signing time, certificate, the authority's policy), with the certificate.
        /// </summary>
        public static XDocument firmar(XDocument xml, Empresa empresa)
        {
            // A wrong path or PIN throws here, before anything is built.
            var certificado = new X509Certificate2(empresa.RutaCertificado, empresa.PinCertificado, X509KeyStorageFlags.Exportable);
            var documento = new XmlDocument { PreserveWhitespace = true };
            // DisableFormatting writes the preserved whitespace nodes as they are. Loading into an
            // XmlDocument with PreserveWhitespace keeps them, so the digest covers the same text
            // that is returned.
            documento.LoadXml(xml.ToString(SaveOptions.DisableFormatting));

            // The signature's Id is unique per call. The SignedProperties and document reference
            // Ids are derived from it, and Target and ObjectReference point back to them.
            string id = "Signature-" + Guid.NewGuid().ToString("N");
            XNamespace xades = NsXades, ds = SignedXml.XmlDsigNamespaceUrl;
            // This element is placed in two parents. LINQ to XML clones an element that already
            // has a parent, so both digests appear.
            var digest = new XElement(ds + "DigestMethod", new XAttribute("Algorithm", SignedXml.XmlDsigSHA256Url));
            var propiedades = new XElement(xades + "QualifyingProperties",
                new XAttribute(XNamespace.Xmlns + "xades", NsXades), new XAttribute(XNamespace.Xmlns + "ds", ds), new XAttribute("Target", "#" + id),
                new XElement(xades + "SignedProperties", new XAttribute("Id", id + "-SignedProperties"),
                    new XElement(xades + "SignedSignatureProperties",
                        new XElement(xades + "SigningTime", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")),
                        new XElement(xades + "SigningCertificate", new XElement(xades + "Cert",
                            new XElement(xades + "CertDigest", digest, new XElement(ds + "DigestValue", Convert.ToBase64String(SHA256.Create().ComputeHash(certificado.RawData)))),
                            new XElement(xades + "IssuerSerial",
                                new XElement(ds + "X509IssuerName", certificado.IssuerName.Name),
                                new XElement(ds + "X509SerialNumber", BigInteger.Parse("0" + certificado.SerialNumber, NumberStyles.HexNumber).ToString())))),
                        new XElement(xades + "SignaturePolicyIdentifier", new XElement(xades + "SignaturePolicyId",
                            new XElement(xades + "SigPolicyId", new XElement(xades + "Identifier", Politica)),
                            new XElement(xades + "SigPolicyHash", digest, new XElement(ds + "DigestValue", HashPolitica))))),
                    new XElement(xades + "SignedDataObjectProperties", new XElement(xades + "DataObjectFormat", new XAttribute("ObjectReference", "#" + id + "-Documento"),
                        new XElement(xades + "MimeType", "text/xml"), new XElement(xades + "Encoding", "UTF-8")))));
            // ReadNode makes the properties an XmlElement owned by documento without inserting it
            // into the tree.
            XmlElement qualifying = (XmlElement)documento.ReadNode(propiedades.CreateReader());

            var firma = new FirmaXades(documento, qualifying);
            firma.SigningKey = certificado.GetRSAPrivateKey();
            firma.Signature.Id = id;
            firma.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            // The empty URI references the whole document. The enveloped transform removes the
            // signature itself from that digest.
            var referencia = new Reference("") { Id = id + "-Documento", DigestMethod = SignedXml.XmlDsigSHA256Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(referencia);
            // The Type URI marks this reference as XAdES SignedProperties. It is digested after
            // exclusive canonicalization.
            var referenciaPropiedades = new Reference("#" + id + "-SignedProperties") { Type = "http://uri.etsi.org/01903#SignedProperties", DigestMethod = SignedXml.XmlDsigSHA256Url };
            referenciaPropiedades.AddTransform(new XmlDsigExcC14NTransform());
            firma.AddReference(referenciaPropiedades);
            firma.KeyInfo = new KeyInfo();
            firma.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            // SelectNodes(".") gives a node list holding just the QualifyingProperties element,
            // which becomes the content of ds:Object.
            firma.AddObject(new DataObject { Data = qualifying.SelectNodes(".") });
            // The properties reference is resolved through FirmaXades.GetIdElement during this
            // call, so AddObject must come first.
            firma.ComputeSignature();

            // The signature becomes the root's last child, after the content that was digested.
            documento.DocumentElement.AppendChild(documento.ImportNode(firma.GetXml(), true));
            return XDocument.Parse(documento.OuterXml, LoadOptions.PreserveWhitespace);
        }

        // SignedProperties lives in the signature's ds:Object, outside the document until signed.
        private class FirmaXades : SignedXml
        {
            /// <summary>
            /// This is the QualifyingProperties element that was handed to AddObject. GetIdElement
            /// searches it when the document has no match.
            /// </summary>
            private XmlElement qualifying;

            public FirmaXades(XmlDocument documento, XmlElement qualifying) : base(documento)
            {
                this.qualifying = qualifying;
            }

            public override XmlElement GetIdElement(XmlDocument documento, string id)
            {
                // The document is searched first. Then only the direct children of
                // QualifyingProperties are checked, and SignedProperties is one of them.
                return base.GetIdElement(documento, id) ?? this.qualifying.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("Id") == id);
            }
        }
    }
}
