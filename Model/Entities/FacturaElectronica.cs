/*
 * Maps the authority's electronic invoice onto XmlSerializer: a root class and nested issuer,
 * receiver, detail line, tax, summary, regulation and extra-data classes, each property an element
 * of the same name. XmlSerializer writes public properties in declaration order, so reordering
 * members changes the element order. ShouldSerialize methods drop optional elements that are zero
 * or incomplete, and XmlIgnore keeps Memo, Otros and the receiver's OtrasSenas out of the
 * automatic output.
 */
using System;
using System.Xml.Serialization;

namespace Model.Entities
{
    /// <summary>
    /// The authority's electronic invoice (also the content of a debit note), members in the
    /// element order of the 4.2 schema. Memo and Otros are not carried in the XML; DocumentoXml
    /// writes it in the schema's namespace and formats.
    /// </summary>
    [XmlRoot("FacturaElectronica")]
    public class FacturaElectronica
    {
        public string Clave { get; set; }
        public string NumeroConsecutivo { get; set; }
        /// <summary>
        /// Defaults to the local time when the object is built, so a document serialized later
        /// still carries its construction time unless this is set.
        /// </summary>
        public DateTime FechaEmision { get; set; } = DateTime.Now;
        public FacturaElectronicaEmisor Emisor { get; set; }
        public FacturaElectronicaReceptor Receptor { get; set; }
        public string CondicionVenta { get; set; }
        public string PlazoCredito { get; set; }
        public string MedioPago { get; set; }
        /// <summary>
        /// Written as one DetalleServicio element wrapping a LineaDetalle per array item; a null
        /// array writes neither.
        /// </summary>
        [XmlArray("DetalleServicio")]
        [XmlArrayItem("LineaDetalle")]
        public FacturaElectronicaLineaDetalle[] DetalleServicio { get; set; }
        public FacturaElectronicaResumenFactura ResumenFactura { get; set; }
        public FacturaElectronicaNormativa Normativa { get; set; }
        [XmlIgnore]
        public string Memo { get; set; }
        [XmlIgnore]
        public FacturaElectronicaOtros Otros { get; set; }
    }

    public class FacturaElectronicaEmisor
    {
        public string Nombre { get; set; }
        public FacturaElectronicaEmisorIdentificacion Identificacion { get; set; }
        public FacturaElectronicaEmisorUbicacion Ubicacion { get; set; }
        public FacturaElectronicaEmisorTelefono Telefono { get; set; }
        public string CorreoElectronico { get; set; }
        /// <summary>
        /// Found by XmlSerializer's naming convention; a missing Telefono or a number of 0 leaves
        /// the element out instead of writing an empty or zero phone.
        /// </summary>
        public bool ShouldSerializeTelefono() { return this.Telefono != null && this.Telefono.NumTelefono > 0; }
    }

    public class FacturaElectronicaEmisorIdentificacion
    {
        public string Tipo { get; set; }
        public string Numero { get; set; }
    }

    public class FacturaElectronicaEmisorUbicacion
    {
        /// <summary>
        /// byte keeps each code between 0 and 255.
        /// </summary>
        public byte Provincia { get; set; }
        public byte Canton { get; set; }
        public byte Distrito { get; set; }
        public byte Barrio { get; set; }
        public string OtrasSenas { get; set; }
        /// <summary>
        /// Barrio 0 means none and drops the element, while Provincia, Canton and Distrito are
        /// always written.
        /// </summary>
        public bool ShouldSerializeBarrio() { return this.Barrio > 0; }
    }

    public class FacturaElectronicaEmisorTelefono
    {
        /// <summary>
        /// ushort and uint cap the country code at 65535 and the number at 4294967295.
        /// </summary>
        public ushort CodigoPais { get; set; }
        public uint NumTelefono { get; set; }
    }

    public class FacturaElectronicaReceptor
    {
        public string Nombre { get; set; }
        public FacturaElectronicaReceptorIdentificacion Identificacion { get; set; }
        public FacturaElectronicaReceptorUbicacion Ubicacion { get; set; }
        public string CorreoElectronico { get; set; }
        // Goes into the XML inside Ubicacion (DocumentoXml).
        [XmlIgnore]
        public string OtrasSenas { get; set; }
        /// <summary>
        /// The whole Ubicacion is written only when all three codes are above zero; Provincia 1,
        /// Canton 1, Distrito 0 omits it.
        /// </summary>
        public bool ShouldSerializeUbicacion() { return this.Ubicacion != null && this.Ubicacion.Provincia > 0 && this.Ubicacion.Canton > 0 && this.Ubicacion.Distrito > 0; }
    }

    public class FacturaElectronicaReceptorIdentificacion
    {
        public string Tipo { get; set; }
        public string Numero { get; set; }
    }

    public class FacturaElectronicaReceptorUbicacion
    {
        public byte Provincia { get; set; }
        public byte Canton { get; set; }
        public byte Distrito { get; set; }
    }

    public class FacturaElectronicaLineaDetalle
    {
        /// <summary>
        /// As a byte, line numbers stop at 255.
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
        /// A null Impuesto is not written, which gives a line with no tax element.
        /// </summary>
        public FacturaElectronicaLineaDetalleImpuesto Impuesto { get; set; }
        public decimal MontoTotalLinea { get; set; }
    }

    public class FacturaElectronicaLineaDetalleImpuesto
    {
        public int Codigo { get; set; }
        public decimal Tarifa { get; set; }
        public decimal Monto { get; set; }
    }

    /// <summary>
    /// Besides the fields shared with the credit note's summary, this one carries TotalServGravados
    /// and TotalServExentos right after TipoCambio.
    /// </summary>
    public class FacturaElectronicaResumenFactura
    {
        public string CodigoMoneda { get; set; }
        public decimal TipoCambio { get; set; }
        public decimal TotalServGravados { get; set; }
        public decimal TotalServExentos { get; set; }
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

    public class FacturaElectronicaNormativa
    {
        /// <summary>
        /// Both defaults fill the regulation reference, so a new Normativa needs no setup; the date
        /// is a fixed string, not a DateTime.
        /// </summary>
        public string NumeroResolucion { get; set; } = "DGT-R-48-2016";
        public string FechaResolucion { get; set; } = "07-10-2016 08:00:00";
    }

    /// <summary>
    /// Extra purchase and shipping data kept only in memory; its parent property is XmlIgnore.
    /// </summary>
    public class FacturaElectronicaOtros
    {
        public string NoProveedor { get; set; }
        public string OrdenCompra { get; set; }
        public string ShipMethod { get; set; }
        public string NoRecibo { get; set; }
        public string FechaRecepcion { get; set; }
        public string FechaOrdenCompra { get; set; }
        public string Terminos { get; set; }
    }
}
