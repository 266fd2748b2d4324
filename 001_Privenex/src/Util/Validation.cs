using System.Linq;
using System.Text.RegularExpressions;

namespace Privenex.Util
{
    public static class Validation
    {
        private static readonly int[] PesosCuit = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };

        /// <summary>CUIT de 11 dígitos cuyo último dígito es el verificador módulo 11.</summary>
        public static bool isValidCuit(string cuit)
        {
            if (cuit == null || !Regex.IsMatch(cuit, @"^\d{11}$"))
                return false;
            int suma = PesosCuit.Select((p, i) => p * (cuit[i] - '0')).Sum();
            int verificador = 11 - suma % 11;
            if (verificador == 11) verificador = 0;
            if (verificador == 10) return false;
            return verificador == cuit[10] - '0';
        }

        /// <summary>Destinación: año (2), aduana (3), tipo (4), número (6) y letra clave: 22777SIMI001202N.</summary>
        public static bool isValidDestinacion(string despacho)
        {
            return despacho != null && Regex.IsMatch(despacho, @"^\d{5}[A-Z0-9]{4}\d{6}[A-Z]$");
        }
    }
}
