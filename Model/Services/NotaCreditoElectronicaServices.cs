using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Entities;

namespace Model.Services
{
    public class NotaCreditoElectronicaServices : INotaCreditoElectronicaServices
    {
        public XDocument BuildXml(NotaCreditoElectronica notaCredito, CreditMemo creditMemo, bool includeSign) { throw new NotImplementedException(); }
        public Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCredito, CreditMemo creditMemo) { throw new NotImplementedException(); }
        public Task<bool> Consultar(RegistroHistorial registro) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }
}
