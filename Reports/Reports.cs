using System;
using System.Collections.Generic;
using Model.Entities;

namespace Reports
{
    public class PdfReport
    {
        public PdfReport(string path, bool vistaPrevia, bool isRechazado) { }
        public bool IsNotaDebito { get; set; }
        public FacturaElectronicaEmisor EmpresaEmisor { get; set; }
        public FacturaElectronicaReceptor EmpresaReceptor { get; set; }
        public FacturaElectronica Factura { get; set; }
        public bool create(Configuracion configuracion, Imagen sistema, Imagen logo, string marcaDeAgua) { throw new NotImplementedException(); }
    }

    public class PdfReportNotaCredito
    {
        public PdfReportNotaCredito(string path, bool vistaPrevia, bool isRechazado) { }
        public NotaCreditoElectronicaEmisor EmpresaEmisor { get; set; }
        public NotaCreditoElectronica NotaCredito { get; set; }
        public bool create(Configuracion configuracion, Imagen sistema, Imagen logo, string marcaDeAgua) { throw new NotImplementedException(); }
    }

    public class XlsReportHistorial
    {
        public void create(List<RegistroHistorial> registros, Empresa empresa, Imagen imagen) { throw new NotImplementedException(); }
    }
}
