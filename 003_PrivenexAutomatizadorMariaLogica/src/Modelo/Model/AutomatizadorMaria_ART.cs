/*
 * Holds an ART item's columns plus its validation state. Errores starts empty and CPLValidos
 * starts true, so a new item counts as valid until a caller adds an error or clears CPLValidos.
 */
using System.Collections.Generic;
using System.Linq;
using Privenex.Utilidades.General.Entidades.WebUtils;

namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>Ítem (ART) de un despacho.</summary>
    public class AutomatizadorMaria_ART
    {
        public int ID { get; set; }
        public string NART { get; set; }
        public string NARTEXT { get; set; }
        public string LISTA { get; set; }
        public string CARTPAYORI { get; set; }
        public string CARTPAYPRC { get; set; }
        public string IESPNCE { get; set; }
        /// <summary>
        /// Unlike Errores, Ventajas has no initializer and stays null until it is assigned.
        /// </summary>
        public List<string> Ventajas { get; set; }
        public List<string> Errores { get; set; } = new List<string>();
        public bool CPLValidos { get; set; } = true;
        public WebUtilsListaDatosFila WebUtilsListaDatosFila { get; set; } = new WebUtilsListaDatosFila();

        /// <summary>Válido cuando tiene su información complementaria y ningún error.</summary>
        public bool DatosSonValidos()
        {
            // CPLValidos true with one error returns false, and an empty Errores with CPLValidos
            // false also returns false.
            return CPLValidos && !Errores.Any();
        }
    }

    /// <summary>Información complementaria (CPL) de un ítem.</summary>
    public class AutomatizadorMaria_CPL
    {
        public string NART { get; set; }
        public string CCPL { get; set; }
    }
}
