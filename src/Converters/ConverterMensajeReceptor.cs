/*
 * Turns a receptor-message code into display text for one-way bindings; the value is parsed from
 * its string form, so 2 and "2" both give "Aceptado Parcialmente".
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ViewDesktop.Converters
{
    public class ConverterMensajeReceptor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retorno = "";
            int mensaje = 0;
            // A null or non-numeric value leaves mensaje at 0, which falls to the default "N/D",
            // as does any code outside 1 to 3.
            int.TryParse(value?.ToString(), out mensaje);
            switch(mensaje)
            {
                case 1:
                    retorno = "Aceptado";
                    break;
                case 2:
                    retorno = "Aceptado Parcialmente";
                    break;
                case 3:
                    retorno = "Rechazado";
                    break;
                default:
                    retorno = "N/D";
                    break;
            }
            return retorno;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
