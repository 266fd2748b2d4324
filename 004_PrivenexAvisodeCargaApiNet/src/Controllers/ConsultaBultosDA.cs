/*
 * Saves the outcome of a bultos query through the stored procedure sp_ConsultaBultos_Ins inside
 * one transaction. InsertarRespuesta reads the connection string from the CadenaConeccion app
 * setting, opens a connection and begins a transaction, then passes that transaction to
 * InsertarRespuestaConsulta. The helper binds the query keys, the success flag, error code,
 * message, a timestamp and the fields of rta.consultaBultos as procedure parameters. After the
 * procedure runs, the transaction is committed and true is returned; any exception inside the try
 * rolls the insert back, is logged and becomes false.
 */
namespace Privenex.AvisodeCargaApiNet.Controllers
{
    using System.Data;
    using System.Data.SqlClient;
    using Privenex.MyMaria.KitSock;
    using Privenex.Util.Log;
    using Privenex.Utilidades.General;
    using System;
    using System.Configuration;

    public class ConsultaBultosDA
    {
        /// <summary>
        /// Returns true only when the procedure ran and the commit succeeded. The connection is
        /// opened before the try block, so a bad connection string or an unreachable server throws
        /// to the caller instead of returning false.
        /// </summary>
        public static bool InsertarRespuesta(string Manifiesto, string Puerto, string DocumentoTransporte, string Aduana, RespuestaConsultaBultos rta)
        {
            var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
            using (var CONN = new SqlConnection(conectionString))
            {
                CONN.Open();
                using (SqlTransaction transaction = CONN.BeginTransaction())
                {
                    try
                    {
                        // A null rta, or a null rta.consultaBultos, throws a
                        // NullReferenceException here or in the helper; it is caught below, so the
                        // caller just gets false.
                        InsertarRespuestaConsulta(0, Manifiesto, Puerto, DocumentoTransporte, Aduana, rta.Exito, rta.CodError, rta.Msg, DateTime.Now, rta.consultaBultos, transaction);

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exception)
                    {
                        // Rolling back undoes the single insert; the log entry keeps only the
                        // exception message, not its stack trace.
                        transaction.Rollback();
                        MyLog.getLog().Info("Error en InsertarRespuesta de Consulta Bultos:" + exception.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens, commits and disposes nothing but its own command: the caller owns the connection
        /// and transaction. The command is enlisted through the third constructor argument, which
        /// SqlClient requires while a local transaction is active on the connection.
        /// </summary>
        private static void InsertarRespuestaConsulta(int insUpd, 
           string Manifiesto, 
           string Puerto,
           string DocumentoTransporte,
           string  Aduana,
           bool Exito,
           string  CodError,
           string Msg,
           DateTime FechaConsulta,
           ConsultaBultos consultaBultos, 
           SqlTransaction transaction)
        {
            using (var cmd = new SqlCommand("sp_ConsultaBultos_Ins", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // Variable-length output parameters need an explicit size; here @Control can
                // return at most 255 characters.
                SqlParameter outputIdParam = new SqlParameter("@Control", SqlDbType.NVarChar, 255);
                outputIdParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputIdParam);

                SqlParameter outputGeneradorIdParam = new SqlParameter("@Generadorid", SqlDbType.Decimal);
                outputGeneradorIdParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputGeneradorIdParam);

                
                cmd.Parameters.AddWithValue("@Manifiesto",Manifiesto);
                cmd.Parameters.AddWithValue("@Puerto",Puerto);
                cmd.Parameters.AddWithValue("@DocumentoTransporte",DocumentoTransporte);
                cmd.Parameters.AddWithValue("@Aduana",Aduana);
                cmd.Parameters.AddWithValue("@FechaConsulta",FechaConsulta);

                cmd.Parameters.AddWithValue("@Exito", Exito);
                cmd.Parameters.AddWithValue("@CodError", CodError);
                cmd.Parameters.AddWithValue("@Msg", Msg);
                
                cmd.Parameters.AddWithValue("@CodigoEmbalaje", consultaBultos.CodigoEmbalaje);
                cmd.Parameters.AddWithValue("@CantidadTotal", consultaBultos.CantidadTotal);
                cmd.Parameters.AddWithValue("@CantidadParcial", consultaBultos.CantidadParcial);
                cmd.Parameters.AddWithValue("@PesoVolumen", consultaBultos.PesoVolumen);
                cmd.Parameters.AddWithValue("@UnidadDeMedida", consultaBultos.UnidadDeMedida);
                cmd.Parameters.AddWithValue("@NroDeBulto", consultaBultos.NroDeBulto);
                cmd.Parameters.AddWithValue("@CantidadAAfectar", consultaBultos.CantidadAAfectar);
                cmd.Parameters.AddWithValue("@TipoEmbalaje", consultaBultos.TipoEmbalaje);
                cmd.Parameters.AddWithValue("@CantSobFaltantes", consultaBultos.CantSobFaltantes);
                cmd.Parameters.AddWithValue("@PesoVolumenManif", consultaBultos.PesoVolumenManif);


                // CommandTimeout is in seconds, so 9000 allows up to 150 minutes instead of the
                // 30-second default.
                cmd.CommandTimeout = 9000;
                // run the procedure
                cmd.ExecuteNonQuery();
            }
        }
    }
}
