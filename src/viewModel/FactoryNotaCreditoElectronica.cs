/*
 * Builds an electronic credit note from a CreditMemo, the issuing company and the customer.
 * Payment terms give the sale condition and the credit days. The customer's type string gives the
 * receiver's location. Each non-discount memo item becomes a detail line, which takes its share of
 * the nearest following discount item and a fixed 13 percent tax unless exempt. The summary totals
 * are then added up from those finished lines, so the lines must be built first.
 */
using Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewDesktop.viewModel
{
    public class FactoryNotaCreditoElectronica
    {

        public static NotaCreditoElectronica createFrom(CreditMemo creditMemo, Empresa empresa, Customer customer)
        {
            var notaCredito = new NotaCreditoElectronica();

            // Datos de la Factura Electronica.
            setDatosFactura(notaCredito, creditMemo);

            // Normativa and InformacionReferencia are created empty here and are not filled by
            // this factory.
            notaCredito.Emisor = getEmisor(empresa);
            notaCredito.Receptor = getReceptor(customer, creditMemo);
            notaCredito.Normativa = new NotaCreditoElectronicaNormativa();
            notaCredito.InformacionReferencia = new NotaCreditoElectronicaInformacionReferencia();
            notaCredito.DetalleServicio = getLineasServicio(creditMemo);
            // The summary reads the finished lines' amounts, discounts and taxes, so it must come
            // after DetalleServicio.
            notaCredito.ResumenFactura = getResumenFactura(creditMemo, notaCredito.DetalleServicio.ToList());
            notaCredito.Memo = creditMemo.Memo;

            return notaCredito;
        }

        private static void setDatosFactura(NotaCreditoElectronica notaCredito, CreditMemo creditMemo)
        {
            // Terminos must not be null. The first run of digits from the fourth character on is
            // the credit term; for example, "01 Net 30" gives "30". With no digits, the match is
            // empty, TryParse fails and the term stays 0.
            var plazoCreditoStr = creditMemo.Terminos.Length >= 3 ? System.Text.RegularExpressions.Regex.Match(creditMemo.Terminos.Substring(3), @"\d+").Value : "0";

            int plazoCredito = 0;
            int.TryParse(plazoCreditoStr, out plazoCredito);
            // The first two characters become the sale condition, so "01 Net 30" gives "01"; a
            // shorter string gives an empty condition.
            notaCredito.CondicionVenta = creditMemo.Terminos.Length >= 2 ? creditMemo.Terminos?.Substring(0, 2) : "";
            notaCredito.PlazoCredito = $"{plazoCredito} días";
            notaCredito.MedioPago = creditMemo?.MedioPago ?? "01";

        }

        private static NotaCreditoElectronicaReceptor getReceptor(Customer customer, CreditMemo creditMemo)
        {
            var notaCreditoReceptor = new NotaCreditoElectronicaReceptor();
            notaCreditoReceptor.Nombre = customer.Nombre;
            notaCreditoReceptor.CorreoElectronico = customer.CorreoElectronico;
            notaCreditoReceptor.Identificacion = new NotaCreditoElectronicaReceptorIdentificacion();
            notaCreditoReceptor.Identificacion.Numero = customer.AccountNo;
            // Only the first two characters of TipoId are kept; a null TipoId stays null.
            notaCreditoReceptor.Identificacion.Tipo = creditMemo.TipoId?.Substring(0, 2);

            int provincia = 0;
            int canton = 0;
            int distrito = 0;


            try
            {
                // The location is read after the first colon of CustomerType, up to the next colon
                // and cut at the first dot: one digit for the province, then two for the canton
                // and two for the district. For example, "X:10203.4" gives 1, 2 and 3. A colon at
                // index 0 or no colon leaves all three at 0.
                var indexOfColon = customer.CustomerType.IndexOf(":");
                if (indexOfColon > 0)
                {
                    var provinciaCantonDistritoStr = customer.CustomerType.Substring(indexOfColon);
 
                    var arrProvinciaCantonBarrio = provinciaCantonDistritoStr.Split(':');
                    var provinciaCantonDistritoBarrioStr = arrProvinciaCantonBarrio.ElementAt(1);
                    provinciaCantonDistritoBarrioStr = provinciaCantonDistritoBarrioStr.Substring(0, provinciaCantonDistritoBarrioStr.IndexOf('.'));

                    provincia = int.Parse(provinciaCantonDistritoBarrioStr.Substring(0, 1));
                    canton = int.Parse(provinciaCantonDistritoBarrioStr.Substring(1, 2));
                    distrito = int.Parse(provinciaCantonDistritoBarrioStr.Substring(3, 2));
                }
            }
            catch (Exception e)
            {
                // A missing dot, too few characters or a non-digit ends parsing here. Values
                // already parsed are kept and the rest stay 0.
                Console.WriteLine(string.Format("Error: {0}", e));
            }

            notaCreditoReceptor.Ubicacion = new NotaCreditoElectronicaReceptorUbicacion();
            notaCreditoReceptor.Ubicacion.Provincia = (byte)provincia;
            notaCreditoReceptor.Ubicacion.Canton = (byte)canton;
            notaCreditoReceptor.Ubicacion.Distrito = (byte)distrito; // esta vez voy a usar este campo, en lugar del campo barrio.
            notaCreditoReceptor.OtrasSenas = customer.OtrasSenas;
           
            return notaCreditoReceptor;
            
        }

        private static NotaCreditoElectronicaEmisor getEmisor(Empresa empresaEmisor)
        {
            var notaCreditoEmisor = new NotaCreditoElectronicaEmisor();
            notaCreditoEmisor.Nombre = empresaEmisor.Nombre;

            notaCreditoEmisor.Identificacion = new NotaCreditoElectronicaEmisorIdentificacion();
            notaCreditoEmisor.Identificacion.Tipo = empresaEmisor.Tipo;
            notaCreditoEmisor.Identificacion.Numero = empresaEmisor.Numero;

            notaCreditoEmisor.Ubicacion = new NotaCreditoElectronicaEmisorUbicacion();
            notaCreditoEmisor.Ubicacion.Provincia = (byte)empresaEmisor.Provincia;
            notaCreditoEmisor.Ubicacion.Canton = (byte)empresaEmisor.Canton;
            notaCreditoEmisor.Ubicacion.Distrito = (byte)empresaEmisor.Distrito;
            notaCreditoEmisor.Ubicacion.Barrio = (byte)empresaEmisor.Barrio;
            notaCreditoEmisor.Ubicacion.OtrasSenas = empresaEmisor.OtrasSenas;

            notaCreditoEmisor.Telefono = new NotaCreditoElectronicaEmisorTelefono();
            notaCreditoEmisor.Telefono.CodigoPais = (ushort)empresaEmisor.CodigoPais;
            notaCreditoEmisor.Telefono.NumTelefono = (uint)empresaEmisor.NumTelefono;

            notaCreditoEmisor.CorreoElectronico = empresaEmisor.CorreoElectronico;

            return notaCreditoEmisor;
        }

        /// <summary>
        /// Discount items are skipped and not numbered, so NumeroLinea counts only the lines kept,
        /// starting at 1 and stored as a byte.
        /// </summary>
        private static NotaCreditoElectronicaDetalleServicioLineaDetalle[] getLineasServicio(CreditMemo creditMemo)
        {
            var lineaDetalleList = new List<NotaCreditoElectronicaDetalleServicioLineaDetalle>();
            int iNumeroLinea = 0;
            int impuestoActual = 13;

            foreach (InvoiceItem invoiceItem in creditMemo.Items)
            {

                // Omitir descuentos.
                if (invoiceItem.isItemDescuento())
                {
                    continue;
                }

                var lineaDetalle = new NotaCreditoElectronicaDetalleServicioLineaDetalle();
                lineaDetalle.NumeroLinea = (byte)(++iNumeroLinea);

                lineaDetalle.Cantidad = invoiceItem.Cantidad;
                // Quantities of 1 or less, including 0 and fractions, are raised to 1 before the
                // total is computed.
                if (lineaDetalle.Cantidad <= 1)
                {
                    lineaDetalle.Cantidad = 1;
                }

                lineaDetalle.UnidadMedida = parseUnidadMedida(invoiceItem.Unidad);
                lineaDetalle.Detalle = invoiceItem.Concepto;
                lineaDetalle.PrecioUnitario = invoiceItem.PrecioUnitario;
                // For example, 2 units at 50 give 100; a discount share of 10 leaves a subtotal of
                // 90, a tax of 11.7 and a line total of 101.7.
                lineaDetalle.MontoTotal = lineaDetalle.Cantidad * lineaDetalle.PrecioUnitario;
                lineaDetalle.MontoDescuento = calcularDescuento(invoiceItem, creditMemo.Items);
                lineaDetalle.NaturalezaDescuento = "Descuento al cliente";
                lineaDetalle.SubTotal = lineaDetalle.MontoTotal - lineaDetalle.MontoDescuento;

                // Impuesto
                lineaDetalle.Impuesto = new NotaCreditoElectronicaDetalleServicioLineaDetalleImpuesto();
                lineaDetalle.Impuesto.Codigo = 1;

                Console.WriteLine($"PRE EXE{invoiceItem.SalesTaxCode}-{lineaDetalle.Impuesto.Monto}");
                
                //  Verificar si el impuesto es el exento. El código para exento es EXE
                if (invoiceItem.SalesTaxCode.Equals("Exe") || invoiceItem.SalesTaxCode.Equals("Non"))
                {
                    Console.WriteLine("No calcular impuestos");
                    Console.WriteLine($"IF EXE{invoiceItem.SalesTaxCode}-{lineaDetalle.Impuesto.Monto}");
                }
                else
                {
                    // The tax is always 13 percent of the subtotal after the discount, whatever
                    // rate the item's code names.
                    var impuestoPorMonto = lineaDetalle.SubTotal * impuestoActual /100;
                    lineaDetalle.Impuesto.Monto = impuestoPorMonto;
                    lineaDetalle.Impuesto.Tarifa = impuestoActual; // Forzar a que el impuesto siempre sea 13
                }

                lineaDetalle.MontoTotalLinea = lineaDetalle.SubTotal + lineaDetalle.Impuesto.Monto;

                lineaDetalleList.Add(lineaDetalle);
            }

            return lineaDetalleList.ToArray();
        }

        /// <summary>
        /// Returns this item's share of the first discount item at or after the window's start. The
        /// window starts just after the last discount before the item, or at 0 if there is none.
        /// The discount's absolute value is split in proportion to each item's Importe between the
        /// window start and that discount. Any exception is logged and 0 is returned.
        /// </summary>
        private static decimal calcularDescuento(InvoiceItem item, List<InvoiceItem> items)
        {
            decimal descuento = 0;
            try
            {
                int currentIndex = items.IndexOf(item);

                // Encontrar el último descuento anterior al item actual.
                var descuentoAnterior = items.Take(currentIndex).Where(i => i.isItemDescuento()).LastOrDefault();
                // Example: with A 100, B 300, discount -40 and C 50, the window for A or B starts
                // at 0 and ends before index 2. The subtotal is 400, so the rate is 10 percent: A
                // gets 10 and B gets 30.
                var descuentoAnteriorIndex = descuentoAnterior == null ? 0 : items.IndexOf(descuentoAnterior) + 1;

                // Encontrar el siguiente descuento.
                var descuentoSiguiente = items.Skip(descuentoAnteriorIndex).Where(i => i.isItemDescuento()).FirstOrDefault();
                // When no discount follows, the index is 0. For C in the example the window starts
                // at 3, so Take gets a negative count, the subtotal is 0 and C gets no discount.
                var descuentoSiguienteIndex = descuentoSiguiente == null ? 0 : items.IndexOf(descuentoSiguiente);

                // Sumar los importes entre el descuento anterior y el siguiente.
                var subtotalDescuento = items.Skip(descuentoAnteriorIndex).Take(descuentoSiguienteIndex - descuentoAnteriorIndex).Sum(i => i.Importe);

                // Obtener el descuento siguiente aplicable con valor absoluto.
                decimal descuentoSiguienteAbs = Math.Abs(descuentoSiguiente?.Importe ?? 0);

                // Obtener el porcentaje del descuento a aplicar.
                if (subtotalDescuento != 0)
                {
                    var percentDescuento = (descuentoSiguienteAbs * 100) / subtotalDescuento;
                    descuento = (item.Importe * percentDescuento) / 100;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error: {e}");
            }

            return descuento;
        }

        private static string parseUnidadMedida(string unidad)
        {
            string retVal = "UNID";
            // The check ignores case, and "sp" is tested last, so "kg sp" gives "SP"; any other
            // unit gives "UNID".
            if (unidad.ToLower().Contains("kil") || unidad.ToLower().Contains("kg")) retVal = "kg";
            if (unidad.ToLower().Contains("sp")) retVal = "SP";
            return retVal;
        }


        private static NotaCreditoElectronicaResumenFactura getResumenFactura(CreditMemo creditMemo, List<NotaCreditoElectronicaDetalleServicioLineaDetalle> lineas)
        {
            var notaCreditoResumenFactura = new NotaCreditoElectronicaResumenFactura();
            notaCreditoResumenFactura.CodigoMoneda = creditMemo.Moneda;
            notaCreditoResumenFactura.TipoCambio = creditMemo.TipoCambio;
            // A line counts as taxed only when its tax amount is nonzero, so a taxable line with a
            // zero subtotal counts as exempt.
            notaCreditoResumenFactura.TotalMercanciasGravadas = lineas.Where(i => i.Impuesto.Monto != 0).ToList().Sum(i => i.MontoTotal);
            notaCreditoResumenFactura.TotalMercanciasExentas = lineas.Where(i => i.Impuesto.Monto == 0).ToList().Sum(i => i.MontoTotal);
            notaCreditoResumenFactura.TotalGravado = notaCreditoResumenFactura.TotalMercanciasGravadas;
            notaCreditoResumenFactura.TotalExento = notaCreditoResumenFactura.TotalMercanciasExentas;
            // The sale totals use MontoTotal before discount, and the discounts are subtracted
            // next. For example, a taxed line of 100 with a 10 discount and 11.7 tax plus an
            // exempt 50 give a sale of 150, a net of 140 and a final total of 151.7.
            notaCreditoResumenFactura.TotalVenta = notaCreditoResumenFactura.TotalGravado + notaCreditoResumenFactura.TotalExento; // Mercancias gravadas + Mercancias Exentas
            notaCreditoResumenFactura.TotalDescuentos = lineas.Sum(l => l.MontoDescuento);
            notaCreditoResumenFactura.TotalVentaNeta = notaCreditoResumenFactura.TotalVenta - notaCreditoResumenFactura.TotalDescuentos;
            notaCreditoResumenFactura.TotalImpuesto = lineas.Sum(l => l.Impuesto.Monto);
            notaCreditoResumenFactura.TotalComprobante = notaCreditoResumenFactura.TotalVentaNeta + notaCreditoResumenFactura.TotalImpuesto;

            return notaCreditoResumenFactura;
        }
    }
}
