using Model.Entities;

namespace ViewDesktop.viewModel
{
    public class FacturaElectronicaViewModel
    {
        /// <summary>
        /// A missing MedioPago sets errores to a message, which the caller reads through the ref
        /// parameter, and makes the invoice invalid.
        /// </summary>
        public bool isValid(ref string errores)
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(FacturaElectronica.MedioPago))
            {
                errores = "El campo medio de pago no debe ser una cadena vacía.";
                isValid = false;
            }
            return isValid;
        }

        public FacturaElectronica FacturaElectronica { get; set; }
        public Invoice Invoice { get; set; }
        public bool IsNotaDeDebito { get; set; }
        public string ArchivosAdjuntos { get; set; }

    }
}
