/*
 * DA classes build SQL text and parameters with P and Lista, then call Ejecutar, Insertar or
 * Seleccionar, each of which disposes its connection before returning. Seleccionar calls the
 * caller's Cargar once per row while the reader is open. Texto, Entero, Doble and Booleano turn
 * DBNull into null inside those delegates.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;

namespace Privenex.AutomatizadorMaria.Datos
{
    /// <summary>
    /// Acceso común de las clases DA: cada llamada abre su conexión (setting CadenaConeccion) y ejecuta SQL parametrizado.
    /// Los errores llegan al que llama.
    /// </summary>
    internal static class BaseDA
    {
        static SqlConnection Conectar()
        {
            SqlConnection Conexion = new SqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]);
            Conexion.Open();
            return Conexion;
        }

        static SqlCommand Comando(string Sql, SqlConnection Conexion, SqlParameter[] Parametros)
        {
            SqlCommand Comando = new SqlCommand(Sql, Conexion);
            Comando.Parameters.AddRange(Parametros);
            return Comando;
        }

        public static SqlParameter P(string Nombre, object Valor)
        {
            // ADO.NET treats a parameter whose value is null as not supplied, so null is sent as
            // DBNull.Value, the SQL NULL.
            return new SqlParameter(Nombre, Valor ?? DBNull.Value);
        }

        /// <summary>Lista de parámetros "(@X0, @X1, ...)" para un IN; "(NULL)" (nada coincide) si la lista está vacía.</summary>
        public static string Lista<T>(List<T> Valores, string Prefijo, List<SqlParameter> Parametros)
        {
            // Parameter names are the prefix plus the index: Valores [3, 5] with "@Estado" adds
            // @Estado0 = 3 and @Estado1 = 5 and returns "(@Estado0, @Estado1)". The prefix must
            // not clash with other parameter names in the same statement.
            var Nombres = new List<string>();
            for (int i = 0; i < Valores.Count; i++)
            {
                Nombres.Add(Prefijo + i);
                Parametros.Add(P(Prefijo + i, Valores[i]));
            }
            // The empty case avoids "IN ()", which SQL rejects as a syntax error.
            return "(" + (Nombres.Count == 0 ? "NULL" : string.Join(", ", Nombres)) + ")";
        }

        public static int Ejecutar(string Sql, params SqlParameter[] Parametros)
        {
            using (SqlConnection Conexion = Conectar())
                return Comando(Sql, Conexion, Parametros).ExecuteNonQuery();
        }

        /// <summary>Ejecuta el INSERT y devuelve el ID generado.</summary>
        public static int Insertar(string Sql, params SqlParameter[] Parametros)
        {
            using (SqlConnection Conexion = Conectar())
            {
                Comando(Sql, Conexion, Parametros).ExecuteNonQuery();
                // The ID query runs on the same open connection as the INSERT, right after it.
                return Convert.ToInt32(new SqlCommand("SELECT LAST_INSERT_ID()", Conexion).ExecuteScalar());
            }
        }

        public static List<T> Seleccionar<T>(string Sql, Func<SqlDataReader, T> Cargar, params SqlParameter[] Parametros)
        {
            var Lista = new List<T>();
            // Rows are copied into the list before the reader and connection are disposed, so
            // Cargar must read the current row and not keep the reader.
            using (SqlConnection Conexion = Conectar())
            using (SqlDataReader Lector = Comando(Sql, Conexion, Parametros).ExecuteReader())
                while (Lector.Read())
                    Lista.Add(Cargar(Lector));
            return Lista;
        }

        public static string Texto(object Valor)
        {
            return Valor == DBNull.Value ? null : Valor.ToString();
        }

        /// <summary>
        /// Callers that cast the result with (int) throw InvalidOperationException when the column
        /// is NULL.
        /// </summary>
        public static int? Entero(object Valor)
        {
            return Valor == DBNull.Value ? (int?)null : Convert.ToInt32(Valor);
        }

        public static double? Doble(object Valor)
        {
            return Valor == DBNull.Value ? (double?)null : Convert.ToDouble(Valor);
        }

        public static bool? Booleano(object Valor)
        {
            return Valor == DBNull.Value ? (bool?)null : Convert.ToBoolean(Valor);
        }
    }
}
