using System;
using Model.Entities;

namespace Model.Concrete
{
    public class AlgoritmoClave
    {
        private Empresa empresa;

        public AlgoritmoClave(Empresa empresa)
        {
            this.empresa = empresa;
        }

        public FacturaNumerosGenerados createNumeros(Invoice invoice) { throw new NotImplementedException(); }
        public FacturaNumerosGenerados createNumeros(CreditMemo creditMemo) { throw new NotImplementedException(); }
        public FacturaNumerosGenerados createNumeros(MensajeReceptor mensajeReceptor) { throw new NotImplementedException(); }
    }

    public class XmlFacturaElectronica
    {
        public FacturaElectronica createFromXml(string xml) { throw new NotImplementedException(); }
    }

    public class XmlNotaDeDebitoCredito
    {
        public FacturaElectronica createFromXml(string xml) { throw new NotImplementedException(); }
    }

    public class XmlNotaCreditoElectronica
    {
        public NotaCreditoElectronica createFromXml(string xml) { throw new NotImplementedException(); }
    }
}
