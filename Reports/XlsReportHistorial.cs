/*
 * Writes a one-sheet workbook with EPPlus and saves it to the given path. An optional picture sits
 * at the top right, with the company name and a title in column A. Row 5 holds bold headers, and
 * each history record fills one row from row 6 down.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Model.Entities;
using OfficeOpenXml;

namespace Reports
{
    /**
     * Reporte en Excel (.xlsx) del historial de comprobantes
     */
    public class XlsReportHistorial
    {
        /// <summary>
        /// Order here fixes both the header text and the column numbers the loop writes into;
        /// column 4, Clave, is the one widened at the end.
        /// </summary>
        private static readonly string[] columnas = { "Fecha", "Tipo", "Consecutivo", "Clave", "Emisor", "Receptor", "Total", "Estado" };

        /**
         * Escribe en path una fila por registro, bajo el nombre y la imagen de la empresa
         */
        public void create(List<RegistroHistorial> registros, Empresa empresa, Imagen imagen, string path)
        {
            using (ExcelPackage package = new ExcelPackage())
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Historial");
                // A null image or null Source just leaves the picture out; Image.FromStream throws
                // on bytes that are not an image, and nothing here catches that.
                if (imagen?.Source != null)
                {
                    var picture = sheet.Drawings.AddPicture("Imagen", Image.FromStream(new MemoryStream(imagen.Source)));
                    // SetPosition takes zero-based row and column, so the picture's corner sits at
                    // G1, above the Total and Estado columns and clear of the text in column A.
                    picture.SetPosition(0, 0, 6, 0);
                    picture.SetSize(150, 75);
                }
                sheet.Cells[1, 1].Value = empresa?.Nombre;
                sheet.Cells[1, 1].Style.Font.Size = 16;
                sheet.Cells[2, 1].Value = "Historial de Comprobantes";

                for (int i = 0; i < columnas.Length; i++)
                    sheet.Cells[5, i + 1].Value = columnas[i];
                sheet.Cells[5, 1, 5, columnas.Length].Style.Font.Bold = true;

                // Data starts at row 6, leaving rows 3 and 4 blank; an empty list yields a sheet
                // with only the heading rows.
                int fila = 6;
                foreach (RegistroHistorial registro in registros)
                {
                    sheet.Cells[fila, 1].Value = registro.FechaCreacion;
                    sheet.Cells[fila, 1].Style.Numberformat.Format = "dd/MM/yyyy HH:mm";
                    sheet.Cells[fila, 2].Value = registro.TipoDocumento;
                    sheet.Cells[fila, 3].Value = registro.NumeroConsecutivo;
                    sheet.Cells[fila, 4].Value = registro.Clave;
                    sheet.Cells[fila, 5].Value = registro.NombreEmpresaEmisor;
                    sheet.Cells[fila, 6].Value = registro.NombreEmpresaReceptor;
                    sheet.Cells[fila, 7].Value = registro.Total;
                    sheet.Cells[fila, 7].Style.Numberformat.Format = "#,##0.00";
                    sheet.Cells[fila, 8].Value = registro.EstadoFactura;
                    fila++;
                }
                // Widths are set after the data: 55 for the Clave column, 20 for all others.
                for (int i = 1; i <= columnas.Length; i++)
                    sheet.Column(i).Width = i == 4 ? 55 : 20;

                package.SaveAs(new FileInfo(path));
            }
        }
    }
}
