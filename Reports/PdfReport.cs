/*
 * Turns a FacturaElectronica and its issuer and receiver into label and value rows, detail rows
 * and total rows, all already formatted as text. These go to PdfDocumento.write together with the
 * images, the watermark and the rejection flag. The path and rejection flag come from the
 * constructor. The issuer, receiver, invoice and debit-note flag must be set through the
 * properties before create, which turns any exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;

namespace Reports
{
    /**
     * PDF de una factura electrónica o de una nota de débito (IsNotaDebito)
     */
    public class PdfReport
    {
        private string path;
        /// <summary>
        /// Passed to PdfDocumento, which then stamps RECHAZADO on every page.
        /// </summary>
        private bool isRechazado;

        // La vista previa se distingue por la marca de agua que recibe create.
        public PdfReport(string path, bool vistaPrevia, bool isRechazado)
        {
            this.path = path;
            this.isRechazado = isRechazado;
        }

        public bool IsNotaDebito { get; set; }
        public FacturaElectronicaEmisor EmpresaEmisor { get; set; }
        public FacturaElectronicaReceptor EmpresaReceptor { get; set; }
        /// <summary>
        /// Factura and its ResumenFactura must not be null. The issuer and receiver may be null,
        /// and their rows then print empty.
        /// </summary>
        public FacturaElectronica Factura { get; set; }

        /**
         * Escribe el PDF; retorna true si se escribió
         */
        public bool create(Configuracion configuracion, Imagen sistema, Imagen logo, string marcaDeAgua)
        {
            try
            {
                // A missing Otros is replaced with an empty one, so its fields read as null
                // instead of throwing.
                FacturaElectronicaOtros otros = this.Factura.Otros ?? new FacturaElectronicaOtros();
                FacturaElectronicaResumenFactura resumen = this.Factura.ResumenFactura;
                // Joined fields treat null as empty text. A null Terminos leaves the sale
                // condition followed by a space, and with no order data "Orden de Compra" holds a
                // single space.
                List<string[]> datos = new List<string[]>
                {
                    new[] { "Emisor", this.EmpresaEmisor?.Nombre },
                    new[] { "Identificación", this.EmpresaEmisor?.Identificacion?.Numero },
                    new[] { "Teléfono", this.EmpresaEmisor?.Telefono?.NumTelefono.ToString() },
                    new[] { "Correo", this.EmpresaEmisor?.CorreoElectronico },
                    new[] { "Dirección", this.EmpresaEmisor?.Ubicacion?.OtrasSenas },
                    new[] { "Receptor", this.EmpresaReceptor?.Nombre },
                    new[] { "Identificación", this.EmpresaReceptor?.Identificacion?.Numero },
                    new[] { "Correo", this.EmpresaReceptor?.CorreoElectronico },
                    new[] { "Dirección", this.EmpresaReceptor?.OtrasSenas },
                    new[] { "Clave", this.Factura.Clave },
                    new[] { "Consecutivo", this.Factura.NumeroConsecutivo },
                    new[] { "Fecha", this.Factura.FechaEmision.ToString("dd/MM/yyyy HH:mm") },
                    new[] { "Condición de Venta", this.Factura.CondicionVenta + " " + otros.Terminos },
                    new[] { "Plazo de Crédito", this.Factura.PlazoCredito },
                    new[] { "Medio de Pago", this.Factura.MedioPago },
                    new[] { "Moneda", resumen.CodigoMoneda },
                    new[] { "Tipo de Cambio", PdfDocumento.monto(resumen.TipoCambio) },
                    new[] { "Memo", this.Factura.Memo },
                    new[] { "No. Proveedor", otros.NoProveedor },
                    new[] { "Orden de Compra", otros.OrdenCompra + " " + otros.FechaOrdenCompra },
                    new[] { "Envío", otros.ShipMethod },
                    new[] { "No. Recibo", otros.NoRecibo + " " + otros.FechaRecepcion },
                };
                // A null detail gives no rows. Cantidad keeps up to three decimals without
                // trailing zeros, so 2.50 prints "2.5" and 1.23456 prints "1.235". A line with no
                // tax shows 0.00.
                List<string[]> lineas = (this.Factura.DetalleServicio ?? new FacturaElectronicaLineaDetalle[0]).Select(l => new[]
                {
                    l.Cantidad.ToString("0.###"), l.UnidadMedida, l.Detalle, PdfDocumento.monto(l.PrecioUnitario), PdfDocumento.monto(l.MontoDescuento),
                    PdfDocumento.monto(l.SubTotal), PdfDocumento.monto(l.Impuesto?.Monto ?? 0), PdfDocumento.monto(l.MontoTotalLinea)
                }).ToList();
                // Eleven rows, which PdfDocumento reads as label and amount pairs in this order.
                List<string[]> totales = new List<string[]>
                {
                    new[] { "Servicios Gravados", PdfDocumento.monto(resumen.TotalServGravados) },
                    new[] { "Servicios Exentos", PdfDocumento.monto(resumen.TotalServExentos) },
                    new[] { "Mercancías Gravadas", PdfDocumento.monto(resumen.TotalMercanciasGravadas) },
                    new[] { "Mercancías Exentas", PdfDocumento.monto(resumen.TotalMercanciasExentas) },
                    new[] { "Total Gravado", PdfDocumento.monto(resumen.TotalGravado) },
                    new[] { "Total Exento", PdfDocumento.monto(resumen.TotalExento) },
                    new[] { "Total Venta", PdfDocumento.monto(resumen.TotalVenta) },
                    new[] { "Descuentos", PdfDocumento.monto(resumen.TotalDescuentos) },
                    new[] { "Venta Neta", PdfDocumento.monto(resumen.TotalVentaNeta) },
                    new[] { "Impuesto", PdfDocumento.monto(resumen.TotalImpuesto) },
                    new[] { "Total Comprobante", PdfDocumento.monto(resumen.TotalComprobante) },
                };
                // IsNotaDebito changes only the title; both documents build their rows the same
                // way.
                string titulo = this.IsNotaDebito ? "Nota de Débito Electrónica" : "Factura Electrónica";
                PdfDocumento.write(this.path, this.isRechazado, marcaDeAgua, sistema, logo, titulo, datos, lineas, totales);
                return true;
            }
            catch (Exception ex)
            {
                // The exception goes only to the console, and the caller just sees false.
                Console.WriteLine($"Error: {ex}");
                return false;
            }
        }
    }
}
