using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Privenex.Utilidades.General.Entidades.Enums;
using Privenex.Utilidades.General.Entidades.Maria;

namespace Privenex.Utilidades.General
{
    public static class DespachoUtils
    {
        /// <summary>
        /// Una entrada por cada campo de carátula; es obligatorio cuando la tabla CampoSubRegimen lo marca así para el
        /// subrégimen (sin fila, no es obligatorio).
        /// </summary>
        public static List<CampoSubRegimen> ObtenerCamposSubregimen(string Subregimen)
        {
            var Obligatorios = new List<string>();
            using (SqlConnection Conexion = new SqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]))
            {
                Conexion.Open();
                SqlCommand Comando = new SqlCommand("SELECT Campo FROM CampoSubRegimen WHERE Subregimen = @Subregimen AND Obligatorio = 1", Conexion);
                Comando.Parameters.AddWithValue("@Subregimen", (Subregimen ?? "").Trim());
                using (SqlDataReader Lector = Comando.ExecuteReader())
                    while (Lector.Read())
                        Obligatorios.Add(Lector["Campo"].ToString().Trim().ToUpper());
            }
            return ((CampoCaratulaMariaEnum[])Enum.GetValues(typeof(CampoCaratulaMariaEnum)))
                .Select(C => new CampoSubRegimen { Campo = C, Obligatorio = Obligatorios.Contains(C.ToString()) }).ToList();
        }

        /// <summary>PDF del despacho oficializado, guardado como NroDespacho.pdf en la carpeta RutaPDFOficializados; null si no está.</summary>
        public static byte[] ObtenerPDF(string NroDespacho)
        {
            if (string.IsNullOrWhiteSpace(NroDespacho))
                return null;
            string Ruta = Path.Combine(ConfiguracionUtils.ObtenerValor("RutaPDFOficializados", null, true), NroDespacho.Trim() + ".pdf");
            return File.Exists(Ruta) ? File.ReadAllBytes(Ruta) : null;
        }
    }
}
