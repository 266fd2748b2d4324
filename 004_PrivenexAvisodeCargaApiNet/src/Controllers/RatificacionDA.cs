/*
 * Stores and reads the history of dispatch ratifications attempted on the AFIP portal. The insert
 * builds the full dispatch number from the ratification's parts and records the message and
 * result. Both reads go through Obtener, which runs a stored procedure and maps each row to
 * RatificacionDespachoHistorico. The date query parses its text dates before sending them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>Ratificacion de un despacho intentada en el portal de AFIP, con su resultado.</summary>
    public class RatificacionDespachoHistorico
    {
        public long Generadorid { get; set; }
        public DateTime FechaRatificacion { get; set; }
        public string CuitLogin { get; set; }
        public string CuitDespa { get; set; }
        public string EmpresaCombo { get; set; }
        public string TipoAgente { get; set; }
        public string Despacho { get; set; }
        public string CanalAsignado { get; set; }
        public string ResultMessage { get; set; }
        public string ScrapResult { get; set; }
    }

    /// <summary>
    /// Historico de ratificaciones (tabla RatificacionDespachoHistorico), con el mismo patron que
    /// AvisoDeCargaDA: conexion propia desde CadenaConeccion, la escritura en una transaccion que
    /// devuelve false si falla, y las lecturas null si fallan.
    /// </summary>
    public static class RatificacionDA
    {
        /// <summary>
        /// ParseExact tries these formats in this order, and a text must match one of them exactly,
        /// with no surrounding spaces.
        /// </summary>
        static readonly string[] FormatosFecha = { "yyyy-MM-dd", "dd/MM/yyyy", "yyyyMMdd" };

        public static bool InsertarInformacionRatificacion(RatificacionModel Ratificacion, string ResultMessage, AfipScrapResultType ScrapResult)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // Opening the connection and starting the transaction sit outside the try, so a
                // failure there throws to the caller instead of returning false.
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_RatificacionDespachoHistorico_Ins", sqlConnection1, transaction))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            // The ratification time is the server's local clock at the moment of
                            // insert, not a value from the request.
                            cmd.Parameters.AddWithValue("@FechaRatificacion", DateTime.Now);
                            cmd.Parameters.AddWithValue("@CuitLogin", Ratificacion.CuitLogin);
                            cmd.Parameters.AddWithValue("@CuitDespa", Ratificacion.CuitDespa);
                            cmd.Parameters.AddWithValue("@EmpresaCombo", Ratificacion.EmpresaCombo);
                            cmd.Parameters.AddWithValue("@TipoAgente", Ratificacion.TipoAgente);
                            // The parts are joined with no separator, in the same order as the
                            // Despacho field of ParamGetHistoricoRatificacionDespacho, so that
                            // lookup can match the stored string; a null part adds nothing.
                            cmd.Parameters.AddWithValue("@Despacho", Ratificacion.Anio + Ratificacion.Aduana + Ratificacion.TipoDeclaracion
                                + Ratificacion.Secuencia + Ratificacion.DigitoVerificador);
                            cmd.Parameters.AddWithValue("@CanalAsignado", Ratificacion.CanalAsignado);
                            cmd.Parameters.AddWithValue("@ResultMessage", ResultMessage);
                            // Stored as the enum name, which RatificacionDespachoHistorico later
                            // reads back as text.
                            cmd.Parameters.AddWithValue("@ScrapResult", ScrapResult.ToString());
                            // CommandTimeout is in seconds, so 9000 allows 150 minutes before the
                            // call throws into the catch.
                            cmd.CommandTimeout = 9000;
                            cmd.ExecuteNonQuery();
                        }
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        // Any failure inside the try undoes the insert; the caller only sees
                        // false, and the message goes to the log at Info level.
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en InsertarInformacionRatificacion:" + exc.Message);
                        return false;
                    }
                }
            }
        }

        public static List<RatificacionDespachoHistorico> ObtenerRatificacionDespachoHistorico(ParamGetHistoricoRatificacionDespacho Parametros)
        {
            return Obtener("sp_RatificacionDespachoHistorico", cmd =>
            {
                cmd.Parameters.AddWithValue("@CuitDespachante", Parametros.CuitDespachante);
                cmd.Parameters.AddWithValue("@Despacho", Parametros.Despacho);
            });
        }

        /// <summary>Ratificaciones del despachante entre las dos fechas, ambas incluidas; null si una fecha no se entiende.</summary>
        public static List<RatificacionDespachoHistorico> ObtenerRatificacionDespachoHistoricoPorFecha(string CuitDespachante, string FechaDesde, string FechaHasta)
        {
            return Obtener("sp_RatificacionDespachoHistoricoPorFecha", cmd =>
            {
                cmd.Parameters.AddWithValue("@CuitDespachante", CuitDespachante);
                // ParseExact runs when Obtener invokes this callback inside its try, so a bad date
                // becomes a caught FormatException and the method returns null.
                cmd.Parameters.AddWithValue("@FechaDesde", DateTime.ParseExact(FechaDesde, FormatosFecha, CultureInfo.InvariantCulture, DateTimeStyles.None));
                // Adding one day moves the upper bound to the midnight after FechaHasta, so rows
                // from any time on that day fall below it.
                cmd.Parameters.AddWithValue("@FechaHasta", DateTime.ParseExact(FechaHasta, FormatosFecha, CultureInfo.InvariantCulture, DateTimeStyles.None).AddDays(1));
            });
        }

        /// <summary>
        /// Callers get an empty list when the procedure returns no rows and null when something
        /// failed, so the two cases can be told apart.
        /// </summary>
        static List<RatificacionDespachoHistorico> Obtener(string Procedimiento, Action<SqlCommand> Parametros)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                sqlConnection1.Open();
                try
                {
                    using (SqlCommand cmd = new SqlCommand(Procedimiento, sqlConnection1))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The callback adds the procedure's parameters; it runs after CommandType
                        // is set and inside the try.
                        Parametros(cmd);
                        List<RatificacionDespachoHistorico> lista = new List<RatificacionDespachoHistorico>();
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Convert.ToInt64 and Convert.ToDateTime throw on a database null,
                                // which sends the whole call to the catch. ToString, by contrast,
                                // turns a null text column into an empty string.
                                lista.Add(new RatificacionDespachoHistorico
                                {
                                    Generadorid = Convert.ToInt64(dr["Generadorid"]),
                                    FechaRatificacion = Convert.ToDateTime(dr["FechaRatificacion"]),
                                    CuitLogin = dr["CuitLogin"].ToString(),
                                    CuitDespa = dr["CuitDespa"].ToString(),
                                    EmpresaCombo = dr["EmpresaCombo"].ToString(),
                                    TipoAgente = dr["TipoAgente"].ToString(),
                                    Despacho = dr["Despacho"].ToString(),
                                    CanalAsignado = dr["CanalAsignado"].ToString(),
                                    ResultMessage = dr["ResultMessage"].ToString(),
                                    ScrapResult = dr["ScrapResult"].ToString()
                                });
                            }
                        }
                        return lista;
                    }
                }
                catch (Exception exc)
                {
                    // The log line names the procedure, so failures of the two lookups can be told
                    // apart.
                    Privenex.Util.Log.MyLog.getLog().Info("Error en " + Procedimiento + ":" + exc.Message);
                    return null;
                }
            }
        }
    }
}
