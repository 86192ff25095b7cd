using System;
using System.Linq;
using Model.Concrete;
using Model.Entities;
using Model.Services;
using ViewDesktop.Controller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The documents read from QuickBooks (the company file tests/data/company.xml, answered by the
    /// request processor stand-in) through the controllers with the real repositories.
    /// </summary>
    public class QuickBooksTests
    {
        /// <summary>
        /// January 2024 holds the test documents, while the June 2023 ranges used below hold none
        /// and must give empty results.
        /// </summary>
        private static readonly DateTime desde = new DateTime(2024, 1, 1), hasta = new DateTime(2024, 1, 31);

        private static ControllerFacturarCR facturar()
        {
            Datos.EmpresaGuardada();
            return new ControllerFacturarCR(new QBInvoiceRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(), new EFConfiguracionRepository(),
                new EFImagenRepository(), new FacturaElectronicaServices(), new EFRegistroHistorialRepository(), new MensajeReceptorServices());
        }

        private static ControllerFacturarNotaCreditoCR facturarNotaCredito()
        {
            Datos.EmpresaGuardada();
            return new ControllerFacturarNotaCreditoCR(new QBCreditMemoRepository(), new EFEmpresaCRRepository(), new QBCustomerRepository(), new EFConfiguracionRepository(),
                new EFImagenRepository(), new EFRegistroHistorialRepository(), new NotaCreditoElectronicaServices());
        }

        [Fact]
        public void InvoicesOfTheRangeLeaveOutDebitNotesAndIssuedOnes()
        {
            var controller = facturar();
            // A history record with this TxnID marks that transaction as already issued, so the
            // search leaves it out.
            new EFRegistroHistorialRepository().save(new RegistroHistorial { TxnID = "1A3-1705700000", TipoDocumento = RegistroHistorial.TIPO_DOC_FACTURA, FechaCreacion = DateTime.Now });
            // With false, the search returns regular invoices only, so the debit note 1002 is
            // absent as well.
            Assert.Equal(new[] { "1001" }, controller.searchInvoices(desde, hasta, false).Select(i => i.RefNumber));
            Assert.Empty(controller.searchInvoices(new DateTime(2023, 6, 1), new DateTime(2023, 6, 30), false));
        }

        [Fact]
        public void DebitNotesAreTheInvoicesOnTheDebitTemplate()
        {
            // true selects the invoices on the debit-note template.
            var notas = facturar().searchInvoices(desde, hasta, true);
            Assert.Equal(new[] { "1002" }, notas.Select(i => i.RefNumber));
            // The debit note keeps its own currency and exchange rate instead of the local
            // currency.
            Assert.Equal(new object[] { "USD", 520.5m, "Intereses moratorios", "Sp" },
                new object[] { notas[0].Moneda, notas[0].TipoCambio, notas[0].Items[0].Concepto, notas[0].Items[0].Unidad });
        }

        [Fact]
        public void CreditMemosOfTheRangeLeaveOutIssuedOnes()
        {
            var controller = facturarNotaCredito();
            new EFRegistroHistorialRepository().save(new RegistroHistorial { TxnID = "2B2-1706100000", TipoDocumento = RegistroHistorial.TIPO_DOC_NOTACREDITO, FechaCreacion = DateTime.Now });
            Assert.Equal(new[] { "NC-1" }, controller.searchCreditsMemo(desde, hasta).Select(c => c.RefNumber));
            Assert.Empty(controller.searchCreditsMemo(new DateTime(2023, 6, 1), new DateTime(2023, 6, 30)));
        }

        [Fact]
        public void InvoiceBecomesFacturaWithItsCustomerLinesAndDiscount()
        {
            var controller = facturar();
            Invoice invoice = controller.searchInvoices(desde, hasta, false).Single(i => i.RefNumber == "1001");
            FacturaElectronica f = controller.createFactura(invoice);

            // The receptor's emails come joined with ", ". The casts are needed because a boxed
            // int never equals a boxed byte.
            Assert.Equal(new object[] { "Distribuidora Central S.A.", "3101123456", "02", "compras@central.cr, conta@central.cr", (byte)1, (byte)2, (byte)3 },
                new object[] { f.Receptor.Nombre, f.Receptor.Identificacion.Numero, f.Receptor.Identificacion.Tipo, f.Receptor.CorreoElectronico, f.Receptor.Ubicacion.Provincia, f.Receptor.Ubicacion.Canton, f.Receptor.Ubicacion.Distrito });
            Assert.Equal(new object[] { "02", "30 días", "04", "P-77", "OC-5", "2024-01-05", "R-9", "2024-01-09", "Mensajero" },
                new object[] { f.CondicionVenta, f.PlazoCredito, f.MedioPago, f.Otros.NoProveedor, f.Otros.OrdenCompra, f.Otros.FechaOrdenCompra, f.Otros.NoRecibo, f.Otros.FechaRecepcion, f.Otros.ShipMethod });
            // The discount line (-30) is spread over the two lines before it; the exempt line pays no tax.
            Assert.Equal(new[] { "Cemento gris", "Arroz" }, f.DetalleServicio.Select(l => l.Detalle));
            // The -30 discount is split in proportion to the two line amounts of 200 and 100: 30 ×
            // 200 / 300 = 20 and 30 × 100 / 300 = 10.
            Assert.Equal(new[] { 20m, 10m }, f.DetalleServicio.Select(l => l.MontoDescuento));
            // 23.4 is 0.13 × 180, which is the taxed line after its discount (200 − 20). The
            // exempt line carries 0.
            Assert.Equal(new[] { 23.4m, 0m }, f.DetalleServicio.Select(l => l.Impuesto.Monto));
            var r = f.ResumenFactura;
            // The total is 200 + 100 − 30 + 23.4 = 293.4.
            Assert.Equal(new object[] { "CRC", 200m, 100m, 30m, 23.4m, 293.4m },
                new object[] { r.CodigoMoneda, r.TotalGravado, r.TotalExento, r.TotalDescuentos, r.TotalImpuesto, r.TotalComprobante });
            Assert.NotEmpty(f.Clave);

            // A second discount (-5) falls only on the line between the two discounts.
            invoice.Items.Add(new InvoiceItem { Concepto = "Azúcar", Unidad = "Unidad", Cantidad = 1, PrecioUnitario = 50, Importe = 50, SalesTaxCode = "Tax" });
            invoice.Items.Add(new InvoiceItem { Concepto = "Descuento", Unidad = "", Importe = -5, SalesTaxCode = "Tax", IsDescuento = true });
            // The earlier lines keep 20 and 10, and all of the 5 lands on the new line.
            Assert.Equal(new[] { 20m, 10m, 5m }, controller.createFactura(invoice).DetalleServicio.Select(l => l.MontoDescuento));

            // An unknown customer name gives null rather than an exception.
            Assert.Null(controller.getCustomer("No existe"));
        }

        [Fact]
        public void CreditMemoBecomesNotaCreditoWithItsCustomerLinesAndDiscount()
        {
            var controller = facturarNotaCredito();
            CreditMemo creditMemo = controller.searchCreditsMemo(desde, hasta).Single(c => c.RefNumber == "NC-1");
            NotaCreditoElectronica n = controller.createNotaCredito(creditMemo);

            Assert.Equal(new object[] { "Juan Pérez", "105550666", "01", (byte)4, (byte)1, (byte)1, "02" },
                new object[] { n.Receptor.Nombre, n.Receptor.Identificacion.Numero, n.Receptor.Identificacion.Tipo, n.Receptor.Ubicacion.Provincia, n.Receptor.Ubicacion.Canton, n.Receptor.Ubicacion.Distrito, n.MedioPago });
            // The discount (-8) falls on the line before it only.
            Assert.Equal(new[] { 8m, 0m }, n.DetalleServicio.Select(l => l.MontoDescuento));
            // The total is 110 − 8 + 9.36 = 111.36.
            Assert.Equal(new object[] { 110m, 8m, 9.36m, 111.36m },
                new object[] { n.ResumenFactura.TotalVenta, n.ResumenFactura.TotalDescuentos, n.ResumenFactura.TotalImpuesto, n.ResumenFactura.TotalComprobante });
            Assert.NotEmpty(n.Clave);

            // A second discount (-3) falls only on the line between the two discounts.
            creditMemo.Items.Add(new InvoiceItem { Concepto = "Descuento", Unidad = "", Importe = -3, SalesTaxCode = "Tax", IsDescuento = true });
            // The -3 is placed after the last line, so it reaches only that line, while the first
            // line keeps its 8.
            Assert.Equal(new[] { 8m, 3m }, controller.createNotaCredito(creditMemo).DetalleServicio.Select(l => l.MontoDescuento));
        }
    }
}
