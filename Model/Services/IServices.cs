/*
 * Declares the service contracts the views call for invoices and debit notes, credit notes and
 * receiver messages. In the implementations shown, the Task-returning methods finish their work
 * before returning an already completed task. LogErrores holds the error text left by the latest
 * Facturar or Consultar call.
 */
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
}
