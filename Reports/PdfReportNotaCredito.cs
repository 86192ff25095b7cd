/*
 * Builds the content of a credit note as three tables of string rows and hands them, with the
 * title, images, watermark and rejected flag, to PdfDocumento.write along with the output path.
 * The first table holds labelled header fields for the issuer, receiver, document and referenced
 * document, the second one row per detail line, and the third the labelled totals. The caller sets
 * EmpresaEmisor and NotaCredito before calling create, which reads them without changing them. Any
 * exception while the rows are built or written is printed to the console and becomes a false
 * result, so a caller learns of failure only from the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Model.Entities;

namespace Reports
{
    /**
     * PDF de una nota de crédito electrónica con la referencia al documento que corrige
     */
    public class PdfReportNotaCredito
    {
        /// <summary>
        /// Output file path, fixed at construction and passed unchanged to PdfDocumento.write.
        /// </summary>
        private string path;
        /// <summary>
        /// Passed through to PdfDocumento.write; create itself never branches on it.
        /// </summary>
        private bool isRechazado;

        // La vista previa se distingue por la marca de agua que recibe create.
        public PdfReportNotaCredito(string path, bool vistaPrevia, bool isRechazado)
        {
            this.path = path;
            this.isRechazado = isRechazado;
        }

        /// <summary>
        /// May be left null: every read of it in create goes through ?., so the issuer rows then
        /// carry null values instead of failing.
        /// </summary>
        public NotaCreditoElectronicaEmisor EmpresaEmisor { get; set; }
        /// <summary>
        /// Must be set before create: it is dereferenced without a null check, so a null note ends
        /// in the catch and a false result.
        /// </summary>
        public NotaCreditoElectronica NotaCredito { get; set; }

        /**
         * Escribe el PDF; retorna true si se escribió
         */
        public bool create(Configuracion configuracion, Imagen sistema, Imagen logo, string marcaDeAgua)
        {
            try
            {
                NotaCreditoElectronicaReceptor receptor = this.NotaCredito.Receptor;
                // A missing reference is replaced by a freshly constructed object so the three
                // reference rows are still built from its values.
                NotaCreditoElectronicaInformacionReferencia referencia = this.NotaCredito.InformacionReferencia ?? new NotaCreditoElectronicaInformacionReferencia();
                // The summary is required: currency, exchange rate and every total read it
                // directly, so a null summary makes create return false.
                NotaCreditoElectronicaResumenFactura resumen = this.NotaCredito.ResumenFactura;
                // Label/value pairs in print order; values may be null. In the phone row,
                // Telefono?.NumTelefono.ToString() short-circuits the whole chain, so a missing
                // Telefono gives null rather than an exception.
                List<string[]> datos = new List<string[]>
                {
                    new[] { "Emisor", this.EmpresaEmisor?.Nombre },
                    new[] { "Identificación", this.EmpresaEmisor?.Identificacion?.Numero },
                    new[] { "Teléfono", this.EmpresaEmisor?.Telefono?.NumTelefono.ToString() },
                    new[] { "Correo", this.EmpresaEmisor?.CorreoElectronico },
                    new[] { "Dirección", this.EmpresaEmisor?.Ubicacion?.OtrasSenas },
                    new[] { "Receptor", receptor?.Nombre },
                    new[] { "Identificación", receptor?.Identificacion?.Numero },
                    new[] { "Correo", receptor?.CorreoElectronico },
                    new[] { "Dirección", receptor?.OtrasSenas },
                    new[] { "Clave", this.NotaCredito.Clave },
                    new[] { "Consecutivo", this.NotaCredito.NumeroConsecutivo },
                    new[] { "Fecha", this.NotaCredito.FechaEmision.ToString("dd/MM/yyyy HH:mm") },
                    new[] { "Condición de Venta", this.NotaCredito.CondicionVenta },
                    new[] { "Plazo de Crédito", this.NotaCredito.PlazoCredito },
                    new[] { "Medio de Pago", this.NotaCredito.MedioPago },
                    new[] { "Moneda", resumen.CodigoMoneda },
                    new[] { "Tipo de Cambio", PdfDocumento.monto(resumen.TipoCambio) },
                    new[] { "Referencia", referencia.Numero },
                    new[] { "Tipo y Fecha", referencia.TipoDoc + " " + referencia.FechaEmision.ToString("dd/MM/yyyy") },
                    new[] { "Razón", referencia.Codigo + " " + referencia.Razon },
                    new[] { "Memo", this.NotaCredito.Memo },
                };
                // A null DetalleServicio gives an empty line table. Each line becomes eight cells:
                // quantity with at most three decimals in the current culture (3 prints as "3",
                // 2.5 as "2.5", 1.23456 as "1.235"), unit, description, unit price, discount,
                // subtotal, tax amount (0 when the line has no Impuesto) and line total.
                List<string[]> lineas = (this.NotaCredito.DetalleServicio ?? new NotaCreditoElectronicaDetalleServicioLineaDetalle[0]).Select(l => new[]
                {
                    l.Cantidad.ToString("0.###"), l.UnidadMedida, l.Detalle, PdfDocumento.monto(l.PrecioUnitario), PdfDocumento.monto(l.MontoDescuento),
                    PdfDocumento.monto(l.SubTotal), PdfDocumento.monto(l.Impuesto?.Monto ?? 0), PdfDocumento.monto(l.MontoTotalLinea)
                }).ToList();
                // Nine rows copied straight from ResumenFactura; none is recomputed from the
                // lines, so they print what the note carries even if it disagrees with the line
                // table.
                List<string[]> totales = new List<string[]>
                {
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
                // The watermark and isRechazado are only forwarded here; how they change the
                // output is decided inside PdfDocumento.write.
                PdfDocumento.write(this.path, this.isRechazado, marcaDeAgua, sistema, logo, "Nota de Crédito Electrónica", datos, lineas, totales);
                return true;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, goes to standard output and
                // nothing is rethrown.
                Console.WriteLine($"Error: {ex}");
                return false;
            }
        }
    }
}
