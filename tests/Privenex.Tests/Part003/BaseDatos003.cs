/*
 * Gives tests direct access to the MySQL database named by the CadenaConeccion setting. Escalar
 * runs one parameterized command on a fresh connection, and Insertar builds an INSERT from an
 * anonymous object. Despacho and Fila remember what they insert. Dispose first deletes the rows
 * kept by Fila, then for each declaration its child rows, its events, its processes and finally
 * the declaration itself.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using MySqlConnector;

namespace Privenex.Tests.Part003
{
    /// <summary>Filas que escriben las pruebas de la parte 003; Dispose borra los despachos creados con todas sus filas.</summary>
    public class BaseDatos003 : IDisposable
    {
        static readonly string[] TablasDespacho = { "AutomatizadorMaria_ART", "AutomatizadorMaria_CPL", "AutomatizadorMaria_SRG", "AutomatizadorMaria_DVD",
            "AutomatizadorMaria_IEXTS", "AutomatizadorMaria_BUL", "AutomatizadorMaria_TRC", "Despacho_Documentos", "HistorialAcciones", "VentanaMaria" };
        readonly List<int> Despachos = new List<int>();
        readonly List<Tuple<string, int>> Filas = new List<Tuple<string, int>>();
        /// <summary>
        /// Eleven digits, for example 209 then 12345678; the exclusive upper bound keeps the random
        /// part at eight digits, and the value stays fixed for the whole run.
        /// </summary>
        public static readonly string Cuit = "209" + new Random().Next(10000000, 99999999);

        public static object Escalar(string Sql, params object[] Valores)
        {
            using (var Conexion = new MySqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]))
            {
                Conexion.Open();
                var Comando = new MySqlCommand(Sql, Conexion);
                // Parameters are named @p0, @p1 and so on by position; null goes as DBNull so it
                // is sent as SQL NULL.
                for (int i = 0; i < Valores.Length; i++)
                    Comando.Parameters.AddWithValue("@p" + i, Valores[i] ?? DBNull.Value);
                // Returns the first column of the first row of the first result set, which is how
                // Insertar gets LAST_INSERT_ID after its INSERT.
                return Comando.ExecuteScalar();
            }
        }

        /// <summary>Inserta la fila (propiedades del objeto anónimo = columnas) y devuelve su ID.</summary>
        public static int Insertar(string Tabla, object Fila)
        {
            var Propiedades = Fila.GetType().GetProperties();
            // For example, new { AccionID = 1, Progreso = "40" } gives INSERT INTO T (AccionID,
            // Progreso) VALUES (@p0, @p1); SELECT LAST_INSERT_ID(); names and values come from the
            // same property array, so they line up.
            string Sql = "INSERT INTO " + Tabla + " (" + string.Join(", ", Propiedades.Select(P => P.Name)) + ") VALUES (" +
                string.Join(", ", Propiedades.Select((P, i) => "@p" + i)) + "); SELECT LAST_INSERT_ID();";
            return Convert.ToInt32(Escalar(Sql, Propiedades.Select(P => P.GetValue(Fila)).ToArray()));
        }

        public int Despacho(object Fila)
        {
            int ID = Insertar("AutomatizadorMaria_DDT", Fila);
            Despachos.Add(ID);
            return ID;
        }

        /// <summary>Inserta una fila que Dispose borra por su ID.</summary>
        public int Fila(string Tabla, object Fila)
        {
            int ID = Insertar(Tabla, Fila);
            Filas.Add(Tuple.Create(Tabla, ID));
            return ID;
        }

        public void Dispose()
        {
            foreach (var F in Filas)
                Escalar("DELETE FROM " + F.Item1 + " WHERE ID = @p0", F.Item2);
            foreach (int ID in Despachos)
            {
                foreach (string Tabla in TablasDespacho)
                    Escalar("DELETE FROM " + Tabla + " WHERE AutomatizadorMaria_DDTID = @p0", ID);
                // Events go first, because they are found through the join with their
                // ProcesoDespacho rows.
                Escalar("DELETE e FROM Events e JOIN ProcesoDespacho p ON p.ID = e.ProcesoID WHERE p.AutomatizadorMaria_DDTID = @p0; " +
                    "DELETE FROM ProcesoDespacho WHERE AutomatizadorMaria_DDTID = @p0; DELETE FROM AutomatizadorMaria_DDT WHERE ID = @p0", ID);
            }
        }
    }
}
