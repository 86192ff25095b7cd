using System;
using Model.Entities;

namespace Model.Extensions
{
    public static class EmisorReceptorExtensions
    {
        public static bool IsValid(this FacturaElectronicaEmisor emisor, ref string mensaje) { throw new NotImplementedException(); }
        public static bool IsValid(this FacturaElectronicaReceptor receptor, ref string mensaje) { throw new NotImplementedException(); }
        public static bool IsValid(this NotaCreditoElectronicaEmisor emisor) { throw new NotImplementedException(); }
    }
}
