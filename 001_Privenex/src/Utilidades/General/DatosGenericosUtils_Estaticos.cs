using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace Privenex.Utilidades.General
{
    /// <summary>Datos genéricos que no cambian (tabla Aduana), leídos una vez y guardados en memoria.</summary>
    public static class DatosGenericosUtils_Estaticos
    {
        static Dictionary<string, string> Aduanas;

        /// <summary>Nombre de la aduana de ese código; null si no existe.</summary>
        public static string ObtenerAduanaPorCodigo(string Codigo)
        {
            if (Aduanas == null)
            {
                var Lista = new Dictionary<string, string>();
                using (SqlConnection Conexion = new SqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]))
                {
                    Conexion.Open();
                    SqlCommand Comando = new SqlCommand("SELECT Codigo, Nombre FROM Aduana", Conexion);
                    using (SqlDataReader Lector = Comando.ExecuteReader())
                        while (Lector.Read())
                            Lista[Lector["Codigo"].ToString().Trim()] = Lector["Nombre"].ToString();
                }
                Aduanas = Lista;
            }
            string Nombre;
            return Codigo != null && Aduanas.TryGetValue(Codigo.Trim(), out Nombre) ? Nombre : null;
        }
    }
}
