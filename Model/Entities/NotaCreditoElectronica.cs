/*
 * Maps the authority's electronic credit note onto XmlSerializer, mirroring the invoice model with
 * its own class names. Public properties serialize in declaration order, so the member order is
 * the element order. InformacionReferencia, placed between ResumenFactura and Normativa,
 * identifies the document being referenced; the summary has no service totals and there is no
 * Otros section.
 */
using System;
using System.Xml.Serialization;

namespace Model.Entities
{
    /// <summary>
    /// The authority's electronic credit note, members in the element order of the 4.2 schema.
    /// Memo is not carried in the XML; DocumentoXml writes it in the schema's namespace and formats.
    /// </summary>
    [XmlRoot("NotaCreditoElectronica")]
    public class NotaCreditoElectronica
    {
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
        /// <summary>
        /// Defaults to the local time at construction unless set.
        /// </summary>
        public DateTime FechaEmision { get; set; } = DateTime.Now;
        public NotaCreditoElectronicaEmisor Emisor { get; set; }
        public NotaCreditoElectronicaReceptor Receptor { get; set; }
        public string CondicionVenta { get; set; }
        public string PlazoCredito { get; set; }
        public string MedioPago { get; set; }
        /// <summary>
        /// One DetalleServicio wrapper with a LineaDetalle per array item; a null array omits both.
        /// </summary>
        [XmlArray("DetalleServicio")]
        [XmlArrayItem("LineaDetalle")]
        public NotaCreditoElectronicaDetalleServicioLineaDetalle[] DetalleServicio { get; set; }
        public NotaCreditoElectronicaResumenFactura ResumenFactura { get; set; }
        /// <summary>
        /// A null reference here simply omits the element when serialized.
        /// </summary>
        public NotaCreditoElectronicaInformacionReferencia InformacionReferencia { get; set; }
        public NotaCreditoElectronicaNormativa Normativa { get; set; }
        [XmlIgnore]
        public string Memo { get; set; }
    }

    public class NotaCreditoElectronicaEmisor
    {
        public string Nombre { get; set; }
        public NotaCreditoElectronicaEmisorIdentificacion Identificacion { get; set; }
        public NotaCreditoElectronicaEmisorUbicacion Ubicacion { get; set; }
        public NotaCreditoElectronicaEmisorTelefono Telefono { get; set; }
        public string CorreoElectronico { get; set; }
        /// <summary>
        /// Drops Telefono when missing or when its number is 0.
        /// </summary>
        public bool ShouldSerializeTelefono() { return this.Telefono != null && this.Telefono.NumTelefono > 0; }
    }

    public class NotaCreditoElectronicaEmisorIdentificacion
    {
        public string Tipo { get; set; }
        public string Numero { get; set; }
    }

    public class NotaCreditoElectronicaEmisorUbicacion
    {
        public byte Provincia { get; set; }
        public byte Canton { get; set; }
        public byte Distrito { get; set; }
        public byte Barrio { get; set; }
        public string OtrasSenas { get; set; }
        /// <summary>
        /// Barrio 0 leaves its element out; the other codes are always written.
        /// </summary>
        public bool ShouldSerializeBarrio() { return this.Barrio > 0; }
    }

    public class NotaCreditoElectronicaEmisorTelefono
    {
        public ushort CodigoPais { get; set; }
        /// <summary>
        /// Country code up to 65535, number up to 4294967295.
        /// </summary>
        public uint NumTelefono { get; set; }
    }

    public class NotaCreditoElectronicaReceptor
    {
        public string Nombre { get; set; }
        public NotaCreditoElectronicaReceptorIdentificacion Identificacion { get; set; }
        public NotaCreditoElectronicaReceptorUbicacion Ubicacion { get; set; }
        public string CorreoElectronico { get; set; }
        // Goes into the XML inside Ubicacion (DocumentoXml).
        [XmlIgnore]
        public string OtrasSenas { get; set; }
        /// <summary>
        /// Requires Provincia, Canton and Distrito all above zero; any of them at 0 omits the whole
        /// Ubicacion.
        /// </summary>
        public bool ShouldSerializeUbicacion() { return this.Ubicacion != null && this.Ubicacion.Provincia > 0 && this.Ubicacion.Canton > 0 && this.Ubicacion.Distrito > 0; }
    }

    public class NotaCreditoElectronicaReceptorIdentificacion
    {
        public string Tipo { get; set; }
        public string Numero { get; set; }
    }

    public class NotaCreditoElectronicaReceptorUbicacion
    {
        public byte Provincia { get; set; }
        public byte Canton { get; set; }
        public byte Distrito { get; set; }
    }

    public class NotaCreditoElectronicaDetalleServicioLineaDetalle
    {
        /// <summary>
        /// byte numbering stops at 255 lines.
        /// </summary>
        public byte NumeroLinea { get; set; }
        public decimal Cantidad { get; set; }
        public string UnidadMedida { get; set; }
        public string Detalle { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal MontoTotal { get; set; }
        public decimal MontoDescuento { get; set; }
        public string NaturalezaDescuento { get; set; }
        public decimal SubTotal { get; set; }
        /// <summary>
        /// Null omits the tax element for the line.
        /// </summary>
        public NotaCreditoElectronicaDetalleServicioLineaDetalleImpuesto Impuesto { get; set; }
        public decimal MontoTotalLinea { get; set; }
    }

    public class NotaCreditoElectronicaDetalleServicioLineaDetalleImpuesto
    {
        public int Codigo { get; set; }
        public decimal Tarifa { get; set; }
        public decimal Monto { get; set; }
    }

    /// <summary>
    /// Unlike the invoice summary, no TotalServGravados or TotalServExentos here; mercancía totals
    /// follow TipoCambio directly.
    /// </summary>
    public class NotaCreditoElectronicaResumenFactura
    {
        public string CodigoMoneda { get; set; }
        public decimal TipoCambio { get; set; }
        public decimal TotalMercanciasGravadas { get; set; }
        public decimal TotalMercanciasExentas { get; set; }
        public decimal TotalGravado { get; set; }
        public decimal TotalExento { get; set; }
        public decimal TotalVenta { get; set; }
        public decimal TotalDescuentos { get; set; }
        public decimal TotalVentaNeta { get; set; }
        public decimal TotalImpuesto { get; set; }
        public decimal TotalComprobante { get; set; }
    }

    public class NotaCreditoElectronicaNormativa
    {
        /// <summary>
        /// Defaults fill the regulation reference so it needs no setup; the date is stored as a
        /// fixed string.
        /// </summary>
        public string NumeroResolucion { get; set; } = "DGT-R-48-2016";
        public string FechaResolucion { get; set; } = "07-10-2016 08:00:00";
    }

    /// <summary>
    /// Points to the referenced document by type, number and issue date, with a code and a
    /// free-text reason.
    /// </summary>
    public class NotaCreditoElectronicaInformacionReferencia
    {
        public string TipoDoc { get; set; }
        public string Numero { get; set; }
        /// <summary>
        /// A DateTime, unlike Normativa's date, so XmlSerializer writes it in its own date-time
        /// format.
        /// </summary>
        public DateTime FechaEmision { get; set; }
        public string Codigo { get; set; }
        public string Razon { get; set; }
    }
}
