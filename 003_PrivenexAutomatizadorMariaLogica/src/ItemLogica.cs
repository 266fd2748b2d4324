/*
 * Turns an item number into a zero-padded string whose width depends on the trimmed code.
 */
using System;

namespace Privenex.AutomatizadorMaria.Logica
{
    public static class ItemLogica
    {
        public static string ObtenerItemFormatoCCM(string CARTPAYORI, int NroItem)
        {
            // Example: item 7 gives 0007 for codes 225 or 221, and 000000000007 for any other
            // code.
            if (CARTPAYORI.Trim() == "225")
                return NroItem.ToString("0000");
            else if (CARTPAYORI.Trim() == "221")
                return NroItem.ToString("0000");
            else
                return NroItem.ToString("000000000000");
        }
    }
}
