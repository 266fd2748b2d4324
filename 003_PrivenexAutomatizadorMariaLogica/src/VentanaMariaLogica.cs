/*
 * Fingerprints a window by joining its trimmed, upper-cased title, its button names and the text
 * specific to its kind, then hashing that string with MD5. Input boxes add their text, list views
 * their options and message boxes their message, while any other window kind hashes only its title
 * and buttons.
 */
using System;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;
using Privenex.Utilidades.General;

namespace Privenex.AutomatizadorMaria.Logica
{
    public static class VentanaMariaLogica
    {
        public static String ObtenerHash(VentanaMariaEvents Ventana)
        {
            // Pieces are joined with no separator, so title AB with button C hashes the same as
            // title A with button BC.
            String lstrCadena = "";
            lstrCadena += Ventana.Titulo.Trim().ToUpper();

            foreach (BotonVentanaMariaEvents btn in Ventana.BotonesVentanaMaria)
            {
                lstrCadena += btn.Nombre.Trim().ToUpper();
            }

            if (Ventana is VentanaMaria_InputBox)
            {
                VentanaMaria_InputBox lventana = (VentanaMaria_InputBox)Ventana;
                lstrCadena += lventana.Texto.Trim().ToUpper();
            }
            else if (Ventana is VentanaMaria_ListView)
            {
                VentanaMaria_ListView lventana = (VentanaMaria_ListView)Ventana;
                foreach (String opcion in lventana.Opciones)
                {
                    lstrCadena += opcion.Trim().ToUpper();
                }
            }
            else if (Ventana is VentanaMaria_MessageBox)
            {
                VentanaMaria_MessageBox lventana = (VentanaMaria_MessageBox)Ventana;
                lstrCadena += lventana.Mensaje.Trim().ToUpper();
            }

            return SeguridadUtils.ObtenerHashString(lstrCadena, MetodoHashEnum.MD5);
        }
    }
}
