using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Entities;

namespace Model.Services
{
    public class FacturaElectronicaServices : IFacturaElectronicaServices
    {
        public XDocument BuildXml(FacturaElectronica factura, Invoice invoice, bool includeSign, bool isNotaDeDebito) { throw new NotImplementedException(); }
        public Task<RegistroHistorial> Facturar(FacturaElectronica factura, Invoice invoice, bool isNotaDebito, string archivosAdjuntos) { throw new NotImplementedException(); }
        public Task<bool> Consultar(RegistroHistorial registro) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }
}
