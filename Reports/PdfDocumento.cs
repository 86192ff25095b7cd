/*
 * Lays out a PDF with iTextSharp: an optional image, a centered title, a two-column table of label
 * and value pairs, an eight-column detail table and a right-aligned totals table. write creates a
 * PdfDocumento only to act as the page event handler. That instance carries the watermark text and
 * the rejection flag, which OnEndPage reads as each page ends. monto is the shared amount
 * formatter that callers use when building the rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Model.Entities;

namespace Reports
{
    /**
     * Escribe el PDF de un comprobante (factura, nota de débito o de crédito) a partir de sus datos
     * ya convertidos a texto: PdfReport y PdfReportNotaCredito solo arman esas filas.
     */
    internal class PdfDocumento : PdfPageEventHelper
    {
        private static readonly Font normal = new Font(Font.HELVETICA, 8);
        private static readonly Font negrita = new Font(Font.HELVETICA, 8, Font.BOLD);
        /// <summary>
        /// Eight headers, matching the eight widths of the detail table. Every row in lineas must
        /// carry eight values, or later cells shift into the wrong columns.
        /// </summary>
        private static readonly string[] columnas = { "Cantidad", "Unidad", "Detalle", "Precio Unitario", "Descuento", "Subtotal", "Impuesto", "Total Línea" };

        private string marcaDeAgua;
        private bool isRechazado;

        /**
         * Escribe el PDF en path; datos y totales son pares (etiqueta, valor), lineas filas de las columnas del detalle
         */
        public static void write(string path, bool isRechazado, string marcaDeAgua, Imagen sistema, Imagen logo, string titulo,
            List<string[]> datos, List<string[]> lineas, List<string[]> totales)
        {
            Document document = new Document(PageSize.Letter, 36, 36, 36, 36);
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                writer.PageEvent = new PdfDocumento { marcaDeAgua = marcaDeAgua, isRechazado = isRechazado };
                document.Open();

                // La imagen del sistema, o el logo incluido si no hay una guardada
                byte[] imagen = sistema?.Source ?? logo?.Source;
                if (imagen != null)
                {
                    Image image = Image.GetInstance(imagen);
                    // ScaleToFit keeps the aspect ratio, so a 600 by 200 image becomes 150 by 50.
                    image.ScaleToFit(150, 75);
                    document.Add(image);
                }

                Paragraph encabezado = new Paragraph(titulo, new Font(Font.HELVETICA, 14, Font.BOLD));
                encabezado.Alignment = Element.ALIGN_CENTER;
                encabezado.SpacingAfter = 10;
                document.Add(encabezado);

                document.Add(tabla(datos, new float[] { 1, 3 }, 100));

                // The widths are relative and add up to 13.5. Detalle gets 4/13.5, about 30% of
                // the width, and each amount column gets about 11%.
                PdfPTable detalle = new PdfPTable(new float[] { 1, 1, 4, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f });
                detalle.WidthPercentage = 100;
                detalle.SpacingBefore = 10;
                detalle.HeaderRows = 1;
                foreach (string columna in columnas)
                    detalle.AddCell(new Phrase(columna, negrita));
                foreach (string[] linea in lineas)
                    foreach (string valor in linea)
                        detalle.AddCell(new Phrase(valor, normal));
                document.Add(detalle);

                // The totals use a 2:1 label-to-value ratio within 45% of the page width.
                PdfPTable resumen = tabla(totales, new float[] { 2, 1 }, 45);
                resumen.HorizontalAlignment = Element.ALIGN_RIGHT;
                resumen.SpacingBefore = 10;
                document.Add(resumen);

                // Close flushes the last page, which fires OnEndPage for it. It must run before
                // the using block disposes the stream.
                document.Close();
            }
        }

        /// <summary>
        /// Builds a two-column table with the label in bold. Each pair needs at least two entries,
        /// and a null value prints as an empty cell.
        /// </summary>
        private static PdfPTable tabla(List<string[]> pares, float[] anchos, float porcentaje)
        {
            PdfPTable table = new PdfPTable(anchos);
            table.WidthPercentage = porcentaje;
            foreach (string[] par in pares)
            {
                table.AddCell(new Phrase(par[0], negrita));
                table.AddCell(new Phrase(par[1] ?? "", normal));
            }
            return table;
        }

        /**
         * Marca de agua y sello de rechazado en cada página
         */
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            // DirectContentUnder draws beneath the page content, so the marks stay behind the text
            // and tables.
            PdfContentByte content = writer.DirectContentUnder;
            BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.CP1252, false);
            content.BeginText();
            if (!String.IsNullOrEmpty(this.marcaDeAgua))
            {
                content.SetColorFill(BaseColor.LightGray);
                content.SetFontAndSize(font, 60);
                // (306, 396) is the center of a 612 by 792 point Letter page, and the text is
                // rotated 45 degrees around that point.
                content.ShowTextAligned(Element.ALIGN_CENTER, this.marcaDeAgua, 306, 396, 45);
            }
            if (this.isRechazado)
            {
                content.SetColorFill(BaseColor.Red);
                content.SetFontAndSize(font, 40);
                // Drawn level, lower on the page, 200 points from the bottom.
                content.ShowTextAligned(Element.ALIGN_CENTER, "RECHAZADO", 306, 200, 0);
            }
            content.EndText();
        }

        public static string monto(decimal valor)
        {
            // N2 follows the current culture with two decimals. For example, 1234.5 becomes
            // 1,234.50 in a culture that groups with commas and uses a decimal point.
            return valor.ToString("N2");
        }
    }
}
