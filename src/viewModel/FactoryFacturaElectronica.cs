/*
 * Builds a FacturaElectronica from an Invoice, the issuing Empresa and the Customer through a
 * chain of static helpers called by createFrom. The detail lines must be built before the summary,
 * because getResumenFactura totals only those lines. Invoice items that are discount items never
 * become lines; instead calcularDescuento spreads each one's amount over the items grouped before
 * it. Each line is taxed at 13% unless its SalesTaxCode is "Exe" or "Non". Errors while parsing
 * the receptor's location or a discount are caught and written to the console, which leaves those
 * values at zero.
 */
using Model.Entities;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ViewDesktop.viewModel
{
    public class FactoryFacturaElectronica
    {
        public static FacturaElectronica createFrom(Invoice invoice, Empresa empresa, Customer customer)
        {
            FacturaElectronica facturaElectronica = new FacturaElectronica();
            setDatosFactura(facturaElectronica, invoice);
            facturaElectronica.Emisor = getEmisor(empresa);
            facturaElectronica.Receptor = getReceptor(customer, invoice);
            facturaElectronica.Normativa = new FacturaElectronicaNormativa();
            facturaElectronica.DetalleServicio = getLineasServicio(invoice);
            facturaElectronica.ResumenFactura = getResumenFactura(invoice, facturaElectronica.DetalleServicio.ToList());
            facturaElectronica.Memo = invoice?.Memo ?? "";
            facturaElectronica.Otros = getOtros(invoice);

            return facturaElectronica;
        }

        private static void setDatosFactura(FacturaElectronica factura, Invoice invoice)
        {
            // Takes the first run of digits after the first three characters of Terminos, e.g. "01
            // 30 días" gives "30"; null or short terms give "0", and text without digits gives "",
            // which TryParse rejects, leaving plazoCredito at 0.
            string strPlazo = invoice.Terminos?.Length >= 3 ? System.Text.RegularExpressions.Regex.Match(invoice.Terminos.Substring(3), @"\d+").Value : "0";
            int plazoCredito = 0;
            int.TryParse(strPlazo, out plazoCredito);
            // The first two characters of Terminos are the sale condition; null or shorter terms
            // give "".
            factura.CondicionVenta = (invoice.Terminos?.Length >= 2 ? invoice.Terminos?.Substring(0, 2) : "");
            factura.PlazoCredito = string.Format("{0} días", plazoCredito);
            factura.MedioPago = invoice.MedioPago;
        }

        private static FacturaElectronicaEmisor getEmisor(Empresa empresaEmisor)
        {
            FacturaElectronicaEmisor emisor = new FacturaElectronicaEmisor();
            emisor.Nombre = empresaEmisor.Nombre;
            emisor.Identificacion = new FacturaElectronicaEmisorIdentificacion();
            emisor.Identificacion.Tipo = empresaEmisor.Tipo;
            emisor.Identificacion.Numero = empresaEmisor.Numero;
            emisor.Ubicacion = new FacturaElectronicaEmisorUbicacion();
            emisor.Ubicacion.Provincia = (byte)empresaEmisor.Provincia;
            emisor.Ubicacion.Canton = (byte)empresaEmisor.Canton;
            emisor.Ubicacion.Distrito = (byte)empresaEmisor.Distrito;
            emisor.Ubicacion.Barrio = (byte)empresaEmisor.Barrio;
            emisor.Ubicacion.OtrasSenas = empresaEmisor.OtrasSenas;
            emisor.Telefono = new FacturaElectronicaEmisorTelefono();
            emisor.Telefono.CodigoPais = (ushort)empresaEmisor.CodigoPais;
            emisor.Telefono.NumTelefono = (uint)empresaEmisor.NumTelefono;
            emisor.CorreoElectronico = empresaEmisor.CorreoElectronico;
            return emisor;
        }

        private static FacturaElectronicaReceptor getReceptor(Customer customer, Invoice invoice)
        {
            FacturaElectronicaReceptor receptor = new FacturaElectronicaReceptor();
            receptor.Nombre = customer.Nombre;
            receptor.CorreoElectronico = customer.CorreoElectronico;

            receptor.Identificacion = new FacturaElectronicaReceptorIdentificacion();
            receptor.Identificacion.Numero = customer.AccountNo;
            // Tipo is the first two characters of TipoId, or null when TipoId is null; a
            // one-character TipoId throws here, outside the try.
            receptor.Identificacion.Tipo = invoice.TipoId?.Substring(0, 2);

            // These stay 0 when CustomerType has no colon, or a colon only in first position, or
            // cannot be parsed.
            int provincia = 0, canton = 0, distrito = 0;
            try
            {
                var indexOfSeparator = customer.CustomerType.IndexOf(":");
                if (indexOfSeparator > 0)
                {
                    // The substring keeps the colon, so after Split(':') element 1 is the text
                    // between the first and second colons; e.g. "Retail:10203.X" yields "10203.X",
                    // cut at the dot to "10203", giving provincia 1, canton 2, distrito 3.
                    var nuevoCustomerType = customer.CustomerType.Substring(indexOfSeparator);

                    string strDistrito = nuevoCustomerType.Split(':').ElementAt(1);
                    // A missing '.' makes IndexOf return -1, so Substring throws and all three
                    // values stay 0; a failure on a later Parse keeps the values already assigned.
                    strDistrito = strDistrito.Substring(0, strDistrito.IndexOf('.'));

                    provincia = int.Parse(strDistrito.Substring(0, 1));
                    canton = int.Parse(strDistrito.Substring(1, 2));
                    distrito = int.Parse(strDistrito.Substring(3, 2));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(String.Format("Error: {0}", e));
            }
            receptor.Ubicacion = new FacturaElectronicaReceptorUbicacion();
            receptor.Ubicacion.Provincia = (byte)provincia;
            receptor.Ubicacion.Canton = (byte)canton;
            receptor.Ubicacion.Distrito = (byte)distrito;
            receptor.OtrasSenas = customer.OtrasSenas;
            return receptor;
        }

        private static FacturaElectronicaLineaDetalle[] getLineasServicio(Invoice invoice)
        {
            List<FacturaElectronicaLineaDetalle> itemsLineaDetalle = new List<FacturaElectronicaLineaDetalle>();
            // Counts only non-discount items, so line numbers run 1, 2, 3… with no gaps where
            // discount items sit.
            int numeroLinea = 0;
            int iva = 13;
            foreach (var item in invoice.Items)
            {
                if (item.isItemDescuento())
                {
                    continue;
                }

                FacturaElectronicaLineaDetalle lineaDetalle = new FacturaElectronicaLineaDetalle();
                lineaDetalle.NumeroLinea = (byte)(++numeroLinea);
                lineaDetalle.Cantidad = item.Cantidad;
                lineaDetalle.UnidadMedida = parseUnidadMedida(item.Unidad);
                lineaDetalle.Detalle = item.Concepto;
                lineaDetalle.PrecioUnitario = item.PrecioUnitario;

                // MontoTotal is the gross amount before the discount, and SubTotal is the base for
                // the tax.
                lineaDetalle.MontoTotal = lineaDetalle.Cantidad * lineaDetalle.PrecioUnitario;
                lineaDetalle.MontoDescuento = calcularDescuento(item, invoice.Items);
                lineaDetalle.NaturalezaDescuento = "Descuento al cliente";
                lineaDetalle.SubTotal = lineaDetalle.MontoTotal - lineaDetalle.MontoDescuento;


                lineaDetalle.Impuesto = new FacturaElectronicaLineaDetalleImpuesto();
                lineaDetalle.Impuesto.Codigo = 1;
                Console.WriteLine("PRE EXE" + item.SalesTaxCode + "-" + lineaDetalle.Impuesto.Monto);
                // For exempt items Monto and Tarifa keep their defaults, and the summary treats
                // lines with zero Monto as exempt.
                if (item.SalesTaxCode.Equals("Exe") || item.SalesTaxCode.Equals("Non"))
                {
                    Console.WriteLine("No calcular impuestos");
                    Console.WriteLine("IF EXE" + item.SalesTaxCode + "-" + lineaDetalle.Impuesto.Monto);
                }
                else
                {
                    // e.g. SubTotal 200 gives 200 * 13 / 100 = 26.
                    decimal impuesto = (lineaDetalle.SubTotal * iva) / 100;
                    lineaDetalle.Impuesto.Monto = impuesto;
                    lineaDetalle.Impuesto.Tarifa = iva;
                    Console.WriteLine("ELSE EXE" + item.SalesTaxCode + "-" + lineaDetalle.Impuesto.Monto);
                }

                Console.WriteLine("POS EXE" + item.SalesTaxCode + "-" + lineaDetalle.Impuesto.Monto);

                lineaDetalle.MontoTotalLinea = lineaDetalle.SubTotal + lineaDetalle.Impuesto.Monto;
                itemsLineaDetalle.Add(lineaDetalle);
            }
            return itemsLineaDetalle.ToArray();
        }

        /// <summary>
        /// The discount items divide the list into groups: the group holding this item runs from
        /// just after the previous discount item up to the next discount item. The absolute Importe
        /// of that closing item is shared out in proportion to Importe, e.g. A=100, B=300, D=-40
        /// gives pctItem = 40*100/400 = 10, so A gets 10 and B gets 30.
        /// </summary>
        private static decimal calcularDescuento(InvoiceItem item, List<InvoiceItem> items)
        {
            decimal descuento = 0;
            try
            {
                int indexOfItem = items.IndexOf(item);
                //Buscar item anterior
                var descuentoAnterior = items.Take(indexOfItem).Where(i => i.isItemDescuento()).LastOrDefault();
                int indexOfDescuento = descuentoAnterior == null ? 0 : items.IndexOf(descuentoAnterior) + 1;
                //Buscar item sub total
                var itemSubtotal = items.Skip(indexOfDescuento).Where(i => i.isItemDescuento()).FirstOrDefault();
                // When no discount item follows, the index is 0, so Take gets a negative count and
                // returns nothing; the sum is then 0 and no discount applies.
                int indexOfSubtotal = itemSubtotal == null ? 0 : items.IndexOf(itemSubtotal);
                //Sumar los importes
                var totalImportePorDescontar = items.Skip(indexOfDescuento).Take(indexOfSubtotal - indexOfDescuento).Sum(i => i.Importe);
                //Porcentaje disponible a descontar
                decimal pctDescuento = Math.Abs(itemSubtotal?.Importe ?? 0);
                if (totalImportePorDescontar != 0)
                {
                    //Calcular el porcentaje llevado
                    decimal pctItem = (pctDescuento * 100) / totalImportePorDescontar;
                    //Calcular el monto descontado
                    descuento = (item.Importe * pctItem) / 100;
                }
                         
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e);
            }

            return descuento;
        }

        private static String parseUnidadMedida(string unidad)
        {
            // "sp" is tested last, so it wins over a kilogram match; e.g. "kg sp" gives "Sp".
            string umMH = "Unid";
            if (unidad.ToLower().Contains("kil") || unidad.ToLower().Contains("kg"))
            {
                umMH = "kg";
            }
            if (unidad.ToLower().Contains("sp"))
            {
                umMH = "Sp";
            }
            return umMH;
        }

        private static FacturaElectronicaResumenFactura getResumenFactura(Invoice invoice, List<FacturaElectronicaLineaDetalle> lineas)
        {
            FacturaElectronicaResumenFactura resumen = new FacturaElectronicaResumenFactura();
            resumen.CodigoMoneda = invoice.Moneda;
            resumen.TipoCambio = invoice.TipoCambio;
            resumen.TotalServGravados = 0;
            resumen.TotalServExentos = 0;

            FacturaElectronicaLineaDetalle linea = lineas.FirstOrDefault();
            System.Console.WriteLine("um: " + linea?.UnidadMedida);

            // Only the first line decides whether every line is totalled as a service or as goods;
            // an empty list falls to the goods branch with all sums 0.
            if (linea != null && linea.UnidadMedida.ToLower().Equals("sp"))
            {
                // A line counts as taxed when its tax Monto is non-zero, and the sums use
                // MontoTotal, which is before the discount.
                resumen.TotalServGravados = lineas.Where(i => i.Impuesto.Monto != 0).ToList().Sum(i => i.MontoTotal);
                resumen.TotalServExentos = lineas.Where(i => i.Impuesto.Monto == 0).ToList().Sum(i => i.MontoTotal);
            }
            else
            {
                resumen.TotalMercanciasGravadas = lineas.Where(i => i.Impuesto.Monto != 0).ToList().Sum(i => i.MontoTotal);
                resumen.TotalMercanciasExentas = lineas.Where(i => i.Impuesto.Monto == 0).ToList().Sum(i => i.MontoTotal);
            }

            resumen.TotalGravado = (resumen.TotalMercanciasGravadas + resumen.TotalServGravados);
            resumen.TotalExento = (resumen.TotalMercanciasExentas + resumen.TotalServExentos);
            // Each pair of totals adds the goods and service fields, so the branch not taken above
            // adds only its fields' defaults.
            resumen.TotalVenta = resumen.TotalGravado + resumen.TotalExento;

            resumen.TotalDescuentos = lineas.Sum(l => l.MontoDescuento);

            // Discounts come off after the gross totals and tax is added last; e.g. a taxed line
            // of 100 with a discount of 10 (tax 11.7) plus an exempt line of 50 gives TotalVenta
            // 150, neta 140 and comprobante 151.7.
            resumen.TotalVentaNeta = resumen.TotalVenta - resumen.TotalDescuentos;
            resumen.TotalImpuesto = lineas.Sum(l => l.Impuesto.Monto);
            resumen.TotalComprobante = resumen.TotalVentaNeta + resumen.TotalImpuesto;

            return resumen;
        }

        /// <summary>
        /// Copies the invoice's purchase, shipping and reception fields into the Otros section
        /// without changing them.
        /// </summary>
        private static FacturaElectronicaOtros getOtros(Invoice invoice)
        {
            FacturaElectronicaOtros otros = new FacturaElectronicaOtros();
            otros.NoProveedor = invoice.NoProveedor;
            otros.OrdenCompra = invoice.OrdenCompra;
            otros.ShipMethod = invoice.ShipMethod;
            otros.NoRecibo = invoice.NoRecibo;
            otros.FechaRecepcion = invoice.FechaRecepcion;
            otros.Terminos = invoice.Terminos;
            otros.FechaOrdenCompra = invoice.FechaOrdenCompra;
            return otros;
        }
    }
}
