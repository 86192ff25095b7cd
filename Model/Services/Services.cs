using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using Model.Entities;

namespace Model.Services
{
    public interface IFacturaElectronicaServices
    {
        XDocument BuildXml(FacturaElectronica factura, Invoice invoice, bool includeSign, bool isNotaDeDebito);
        Task<RegistroHistorial> Facturar(FacturaElectronica factura, Invoice invoice, bool isNotaDebito, string archivosAdjuntos);
        Task<bool> Consultar(RegistroHistorial registro);
        string LogErrores { get; }
    }

    public interface INotaCreditoElectronicaServices
    {
        XDocument BuildXml(NotaCreditoElectronica notaCredito, CreditMemo creditMemo, bool includeSign);
        Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCredito, CreditMemo creditMemo);
        Task<bool> Consultar(RegistroHistorial registro);
        string LogErrores { get; }
    }

    public interface IMensajeReceptorServices
    {
        Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor);
        string LogErrores { get; }
    }

    public class FacturaElectronicaServices : IFacturaElectronicaServices
    {
        public XDocument BuildXml(FacturaElectronica factura, Invoice invoice, bool includeSign, bool isNotaDeDebito) { throw new NotImplementedException(); }
        public Task<RegistroHistorial> Facturar(FacturaElectronica factura, Invoice invoice, bool isNotaDebito, string archivosAdjuntos) { throw new NotImplementedException(); }
        public Task<bool> Consultar(RegistroHistorial registro) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }

    public class NotaCreditoElectronicaServices : INotaCreditoElectronicaServices
    {
        public XDocument BuildXml(NotaCreditoElectronica notaCredito, CreditMemo creditMemo, bool includeSign) { throw new NotImplementedException(); }
        public Task<RegistroHistorial> Facturar(NotaCreditoElectronica notaCredito, CreditMemo creditMemo) { throw new NotImplementedException(); }
        public Task<bool> Consultar(RegistroHistorial registro) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }

    public class MensajeReceptorServices : IMensajeReceptorServices
    {
        public Task<RegistroHistorial> Consultar(MensajeReceptor mensajeReceptor) { throw new NotImplementedException(); }
        public string LogErrores { get; private set; }
    }
}
