/*
 * Handles the database side of manifest queries and of notifications about closing deposit entry,
 * through stored procedures on the connection named by the CadenaConeccion app setting. Each
 * public write method opens its own connection and transaction and calls a private helper that
 * enlists a command in that transaction. It then commits, or rolls back and returns false when
 * anything in the try throws. The two Obtener methods open a plain connection and pass it to a
 * Cargar loader, which maps rows through a Load method; they return null on failure. Calls share
 * no state, and each method creates and disposes its own connection.
 */
namespace Privenex.AvisodeCargaApiNet.Controllers
{
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
    using Privenex.MyMaria.KitSock;
	using Privenex.Util.Log;
    using Privenex.Utilidades.General;
    using System;

    public class ConsultaManifiestoDA
    {
        /// <summary>
        /// All manifests in rta.consultaManifiesto are inserted in one transaction, so one failing
        /// insert rolls back those already done. An empty list commits nothing and still returns
        /// true; a null list throws inside the try and returns false.
        /// </summary>
        public static bool InsertarRespuesta(RespuestaConsultaManifiestos rta)
        {
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (var CONN = new SqlConnection(conectionString))
			{
				CONN.Open();
				using (SqlTransaction transaction = CONN.BeginTransaction())
				{
					try
					{
                        foreach (var consultaManifiesto in rta.consultaManifiesto)
                        {
						    // Each Insertar call takes its own DateTime.Now, so rows from one
						    // batch can carry slightly different FechaConsulta values.
						    Insertar(0, consultaManifiesto, transaction);
                        }

						transaction.Commit();
						return true;
					}
					catch (Exception exception)
					{
						transaction.Rollback();
						MyLog.getLog().Info("Error en InsertarRespuesta de Consulta Manifiestos:" + exception.Message);
						return false;
					}
				}
			}
		}

        /// <summary>
        /// MensajeErr is string.Empty on success and the exception message on failure, so callers
        /// can show why the insert failed. Open is outside the try, so connection errors throw
        /// instead of setting MensajeErr.
        /// </summary>
        public static bool InsertarNotificacionCierreIngresoDeposito(ConsultaManifiesto _consultaManifiesto, string Email, string CuitDespachante, out string MensajeErr)
        {
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (var CONN = new SqlConnection(conectionString))
			{
				CONN.Open();
				using (SqlTransaction transaction = CONN.BeginTransaction())
				{
					try
					{

						// The extra leading argument and the transaction select the private
						// five-parameter overload, not this public method.
						InsertarNotificacionCierreIngresoDeposito(0, _consultaManifiesto, Email, CuitDespachante,transaction);

						transaction.Commit();
                        MensajeErr=string.Empty;
						return true;
					}
					catch (Exception exception)
					{
						transaction.Rollback();
						MyLog.getLog().Info("Error en NotificacionCierreIngresoDeposito de Consulta Manifiestos:" + exception.Message);
                        MensajeErr = exception.Message;
						return false;
					}
				}
			}
		}
        

        /// <summary>
        /// Deletes one notification by its generadorid under the same commit or rollback pattern.
        /// MensajeErr is empty on success and carries the exception message on failure.
        /// </summary>
        public static bool EliminarNotificacionCierreIngresoDeposito(int generadorid,out string MensajeErr)
        {
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (var CONN = new SqlConnection(conectionString))
			{
				CONN.Open();
				using (SqlTransaction transaction = CONN.BeginTransaction())
				{
					try
					{

						// A generadorid that matches no row raises no exception here, so the
						// method still returns true unless the procedure itself raises an error.
						EliminarNotificacionCierreIngresoDeposito(generadorid, transaction);

						transaction.Commit();
                        MensajeErr=string.Empty;
						return true;
					}
					catch (Exception exception)
					{
						transaction.Rollback();
						MyLog.getLog().Info("Error en NotificacionCierreIngresoDeposito de Consulta Manifiestos:" + exception.Message);
                        MensajeErr = exception.Message;
						return false;
					}
				}
			}
		}
        
        
        
        
        /// <summary>
        /// Runs sp_CargarNotificacionesCierreIngresoDepositoPendientes without parameters on a
        /// connection the caller has opened. It returns one mapped item per row, or an empty list
        /// when there are none.
        /// </summary>
        private static List<NotificacionesCierreIngresoDepositoPendiente> CargarNotificacionesCierreIngresoDepositoPendientes(SqlConnection sqlConnection)
		{
			using(SqlCommand command  = new SqlCommand("sp_CargarNotificacionesCierreIngresoDepositoPendientes", sqlConnection))
			{
				command.CommandType = CommandType.StoredProcedure;
				SqlDataReader dataReader = null;
				List<NotificacionesCierreIngresoDepositoPendiente> NotificacionesCierreIngresoDepositoPendienteList = new List<NotificacionesCierreIngresoDepositoPendiente>();

				// This runs the procedure once and discards the outcome; the list is built only
				// from the second execution by ExecuteReader below.
				command.ExecuteNonQuery();

				using(SqlDataAdapter dataAdapter  = new SqlDataAdapter(command))
				{

					dataReader = command.ExecuteReader();
					while (dataReader.Read())
					{
                        NotificacionesCierreIngresoDepositoPendiente NotificacionesCierreIngresoDepositoPendiente = LoadNotificacionesCierreIngresoDepositoPendiente(dataReader);
                        NotificacionesCierreIngresoDepositoPendienteList.Add(NotificacionesCierreIngresoDepositoPendiente);
					}

					return NotificacionesCierreIngresoDepositoPendienteList;
				}

			}
		}
        
        /// <summary>
        /// Same flow as the pending loader, but it calls
        /// sp_CargarNotificacionesCierreIngresoDepositoTodas and maps rows with
        /// LoadNotificacionesCierreIngresoDepositoTodas.
        /// </summary>
        private static List<NotificacionesCierreIngresoDepositoTodas> CargarNotificacionesCierreIngresoDepositoTodas(SqlConnection sqlConnection)
		{
			using(SqlCommand command  = new SqlCommand("sp_CargarNotificacionesCierreIngresoDepositoTodas", sqlConnection))
			{
				command.CommandType = CommandType.StoredProcedure;
				SqlDataReader dataReader = null;
				List<NotificacionesCierreIngresoDepositoTodas> NotificacionesCierreIngresoDepositoTodasList = new List<NotificacionesCierreIngresoDepositoTodas>();

				command.ExecuteNonQuery();

				using(SqlDataAdapter dataAdapter  = new SqlDataAdapter(command))
				{

					dataReader = command.ExecuteReader();
					while (dataReader.Read())
					{
                        NotificacionesCierreIngresoDepositoTodas NotificacionesCierreIngresoDepositoTodas = LoadNotificacionesCierreIngresoDepositoTodas(dataReader);
                        NotificacionesCierreIngresoDepositoTodasList.Add(NotificacionesCierreIngresoDepositoTodas);
					}

					return NotificacionesCierreIngresoDepositoTodasList;
				}

			}
		}
		
		/// <summary>
		/// Builds one item from the current row. Each column is checked for DBNull first, and a
		/// null column leaves its property at its default value. The email column feeds
		/// EmailDestinatario. A column missing from the result set makes the indexer throw
		/// IndexOutOfRangeException, which ends the load.
		/// </summary>
		private static NotificacionesCierreIngresoDepositoTodas LoadNotificacionesCierreIngresoDepositoTodas(SqlDataReader dr)
		{
			var NotificacionesCierreIngresoDepositoOut = new NotificacionesCierreIngresoDepositoTodas();

			if (!Convert.IsDBNull(dr["generadorid"]))
			{
				// If generadorid arrives as a decimal, Convert.ToInt32 rounds half to even (7.5
				// gives 8); a value beyond Int32 range throws OverflowException.
				NotificacionesCierreIngresoDepositoOut.generadorid = Convert.ToInt32(dr["generadorid"]);
			}

            if (!Convert.IsDBNull(dr["cuitdespachante"]))
			{
				NotificacionesCierreIngresoDepositoOut.CuitDespachante = dr["cuitdespachante"].ToString();
			}

            if (!Convert.IsDBNull(dr["Aduana"]))
			{
				NotificacionesCierreIngresoDepositoOut.Aduana = dr["Aduana"].ToString();
			}


            if (!Convert.IsDBNull(dr["Puerto"]))
			{
				NotificacionesCierreIngresoDepositoOut.Puerto = dr["Puerto"].ToString();
			}


            if (!Convert.IsDBNull(dr["DocumentoTransporte"]))
			{
				NotificacionesCierreIngresoDepositoOut.DocumentoTransporte = dr["DocumentoTransporte"].ToString();
			}


            if (!Convert.IsDBNull(dr["Manifiesto"]))
			{
				NotificacionesCierreIngresoDepositoOut.Manifiesto = dr["Manifiesto"].ToString();
			}

            if (!Convert.IsDBNull(dr["email"]))
			{
				NotificacionesCierreIngresoDepositoOut.EmailDestinatario = dr["email"].ToString();
			}

			return NotificacionesCierreIngresoDepositoOut;
		}
        
      
        /// <summary>
        /// Reads the same six text columns as the Todas mapper but never reads generadorid, so the
        /// pending procedure's result set needs no such column.
        /// </summary>
        private static NotificacionesCierreIngresoDepositoPendiente LoadNotificacionesCierreIngresoDepositoPendiente(SqlDataReader dr)
		{
			var NotificacionesCierreIngresoDepositoOut = new NotificacionesCierreIngresoDepositoPendiente();

            if (!Convert.IsDBNull(dr["cuitdespachante"]))
			{
				NotificacionesCierreIngresoDepositoOut.CuitDespachante = dr["cuitdespachante"].ToString();
			}

            if (!Convert.IsDBNull(dr["Aduana"]))
			{
				NotificacionesCierreIngresoDepositoOut.Aduana = dr["Aduana"].ToString();
			}


            if (!Convert.IsDBNull(dr["Puerto"]))
			{
				NotificacionesCierreIngresoDepositoOut.Puerto = dr["Puerto"].ToString();
			}


            if (!Convert.IsDBNull(dr["DocumentoTransporte"]))
			{
				NotificacionesCierreIngresoDepositoOut.DocumentoTransporte = dr["DocumentoTransporte"].ToString();
			}


            if (!Convert.IsDBNull(dr["Manifiesto"]))
			{
				NotificacionesCierreIngresoDepositoOut.Manifiesto = dr["Manifiesto"].ToString();
			}

            if (!Convert.IsDBNull(dr["email"]))
			{
				NotificacionesCierreIngresoDepositoOut.EmailDestinatario = dr["email"].ToString();
			}

			return NotificacionesCierreIngresoDepositoOut;
		}

		/// <summary>
		/// Returns an empty list when nothing is pending and null when loading throws. The
		/// exception is neither logged nor passed on, so null is the only sign of failure. Open
		/// sits outside the try and can still throw.
		/// </summary>
		public static List<NotificacionesCierreIngresoDepositoPendiente> ObtenerNotificacionesCierreIngresoDepositoPendientes()
		{
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (SqlConnection sqlConnection = new SqlConnection(conectionString))
			{
				sqlConnection.Open();				
				try
				{
					List<NotificacionesCierreIngresoDepositoPendiente> resultado = CargarNotificacionesCierreIngresoDepositoPendientes(sqlConnection);
					return resultado;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}
        
        /// <summary>
        /// Same contract as the pending variant: an empty list for no rows, null for a swallowed
        /// exception, and connection failures thrown from Open.
        /// </summary>
        public static List<NotificacionesCierreIngresoDepositoTodas> ObtenerNotificacionesCierreIngresoDepositoTodas()
		{
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (SqlConnection sqlConnection = new SqlConnection(conectionString))
			{
				sqlConnection.Open();				
				try
				{
					List<NotificacionesCierreIngresoDepositoTodas> resultado = CargarNotificacionesCierreIngresoDepositoTodas(sqlConnection);
					return resultado;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}
        
        
        
        /// <summary>
        /// Sets the close date for the manifest identified by DocumentoTransporte, Aduana and
        /// Manifiesto inside its own transaction. It returns true after commit and false after
        /// rollback, giving the caller no error text.
        /// </summary>
        public static bool ActualizarFechaCierreIngresoDeposito(
            string DocumentoTransporte,
            string Aduana,
            string Manifiesto,
            DateTime FechaCierreIngresoDeposito)
        {
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
			using (var CONN = new SqlConnection(conectionString))
			{
				CONN.Open();
				using (SqlTransaction transaction = CONN.BeginTransaction())
				{
					try
					{

						ActualizarFechaCierreIngresoDeposito(0,DocumentoTransporte,Aduana,Manifiesto,FechaCierreIngresoDeposito,transaction);

						transaction.Commit();
						return true;
					}
					catch (Exception exception)
					{
						transaction.Rollback();
						MyLog.getLog().Info("Error en InsertarAvisoDeCargaNoExitoso:" + exception.Message);
						return false;
					}
				}
			}
		}
        
        
      /// <summary>
      /// Does the update on the caller's transaction; it only binds the three keys and the date.
      /// </summary>
      private static void ActualizarFechaCierreIngresoDeposito(int InsUpd,
           string DocumentoTransporte,
           string Aduana,
           string Manifiesto,
           DateTime FechaCierreIngresoDeposito,
           SqlTransaction transaction)
        {
			// Only a @Control output parameter is declared here, unlike the insert procedures,
			// which also declare @Generadorid.
			using (var cmd = new SqlCommand("sp_ActualizarFechaCierreIngresoDeposito_Upd", transaction.Connection, transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter outputIdParam = new SqlParameter("@Control", SqlDbType.NVarChar, 255);
				outputIdParam.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(outputIdParam);

                cmd.Parameters.AddWithValue("@DocumentoTransporte", DocumentoTransporte);
                cmd.Parameters.AddWithValue("@Aduana", Aduana);
                cmd.Parameters.AddWithValue("@Manifiesto", Manifiesto);
                cmd.Parameters.AddWithValue("@FechaCierreIngresoDeposito", FechaCierreIngresoDeposito);

				// 9000 seconds, that is 150 minutes, before SqlClient abandons the call.
				cmd.CommandTimeout = 9000;
				// run the procedure
				cmd.ExecuteNonQuery();
			}
		}
        
        
        /// <summary>
        /// Copies one ConsultaManifiesto into the parameters of sp_ConsultaManifiesto_Ins on the
        /// caller's transaction. FechaConsulta is taken from the server's local clock at the moment
        /// of the insert, not from the response object.
        /// </summary>
        private static void Insertar(int insUpd, ConsultaManifiesto consultaManifiesto, SqlTransaction transaction)
        {
			using (var cmd = new SqlCommand("sp_ConsultaManifiesto_Ins", transaction.Connection, transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter outputIdParam = new SqlParameter("@Control", SqlDbType.NVarChar, 255);
				outputIdParam.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(outputIdParam);

				SqlParameter outputGeneradorIdParam = new SqlParameter("@Generadorid", SqlDbType.Decimal);
				outputGeneradorIdParam.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(outputGeneradorIdParam);

                cmd.Parameters.AddWithValue("@FechaConsulta", DateTime.Now);
                cmd.Parameters.AddWithValue("@Puerto", consultaManifiesto.Puerto);
                cmd.Parameters.AddWithValue("@Traslados", consultaManifiesto.Traslados);
                cmd.Parameters.AddWithValue("@Fraccionado", consultaManifiesto.Fraccionado);
                cmd.Parameters.AddWithValue("@Consolidado", consultaManifiesto.Consolidado);
                cmd.Parameters.AddWithValue("@Cancelado", consultaManifiesto.Cancelado);
                cmd.Parameters.AddWithValue("@xxxxx", consultaManifiesto.xxxxx);
                cmd.Parameters.AddWithValue("@NombreAgenteTranspore", consultaManifiesto.NombreAgenteTranspore);
                cmd.Parameters.AddWithValue("@EstadoManifiesto", consultaManifiesto.EstadoManifiesto);
                cmd.Parameters.AddWithValue("@DocumentoTransporte", consultaManifiesto.DocumentoTransporte);
                cmd.Parameters.AddWithValue("@CierreIngresoDeposito", consultaManifiesto.CierreIngresoDeposito);
                cmd.Parameters.AddWithValue("@TipoEmbalaje", consultaManifiesto.TipoEmbalaje);
                cmd.Parameters.AddWithValue("@Bandera", consultaManifiesto.Bandera);
                cmd.Parameters.AddWithValue("@Via", consultaManifiesto.Via);
                cmd.Parameters.AddWithValue("@FechaArribo", consultaManifiesto.FechaArribo);
                cmd.Parameters.AddWithValue("@NombreTranspore", consultaManifiesto.NombreTranspore);
                cmd.Parameters.AddWithValue("@CuitAgenteTransporte", consultaManifiesto.CuitAgenteTransporte);
                cmd.Parameters.AddWithValue("@Marca", consultaManifiesto.Marca);
                cmd.Parameters.AddWithValue("@Manifiesto", consultaManifiesto.Manifiesto);
                cmd.Parameters.AddWithValue("@Deposito", consultaManifiesto.Deposito);
                cmd.Parameters.AddWithValue("@Aduana", consultaManifiesto.Aduana);

				// 9000 seconds, that is 150 minutes, before SqlClient abandons the call.
				cmd.CommandTimeout = 9000;
				// run the procedure
				cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Deletes one notification row by generadorid on the caller's transaction.
        /// </summary>
        private static void EliminarNotificacionCierreIngresoDeposito(int generadorid, SqlTransaction transaction)
        {
			using (var cmd = new SqlCommand("sp_NotificacionCierreIngresoDeposito_Del", transaction.Connection, transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;

					SqlParameter outputIdParam = new SqlParameter("@Control", SqlDbType.NVarChar, 255);
					outputIdParam.Direction = ParameterDirection.Output;
					cmd.Parameters.Add(outputIdParam);

                    cmd.Parameters.AddWithValue("@Generadorid", generadorid);
				
					cmd.CommandTimeout = 9000;
					// run the procedure
					cmd.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Builds a notification from the manifest's Puerto, DocumentoTransporte, Aduana and
        /// Manifiesto, plus the Email and CuitDespachante given by the caller.
        /// </summary>
        private static void InsertarNotificacionCierreIngresoDeposito(int insUpd, ConsultaManifiesto consultaManifiesto, string Email, string CuitDespachante, SqlTransaction transaction)
        {
			using (var cmd = new SqlCommand("sp_NotificacionCierreIngresoDeposito_Ins", transaction.Connection, transaction))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				SqlParameter outputIdParam = new SqlParameter("@Control", SqlDbType.NVarChar, 255);
				outputIdParam.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(outputIdParam);

				SqlParameter outputGeneradorIdParam = new SqlParameter("@Generadorid", SqlDbType.Decimal);
				outputGeneradorIdParam.Direction = ParameterDirection.Output;
				cmd.Parameters.Add(outputGeneradorIdParam);

                cmd.Parameters.AddWithValue("@CuitDespachante", CuitDespachante);
                cmd.Parameters.AddWithValue("@Puerto", consultaManifiesto.Puerto);
                cmd.Parameters.AddWithValue("@DocumentoTransporte", consultaManifiesto.DocumentoTransporte);
                cmd.Parameters.AddWithValue("@Aduana", consultaManifiesto.Aduana);
                cmd.Parameters.AddWithValue("@Manifiesto", consultaManifiesto.Manifiesto);
			    // Every notification inserted through this method starts with Estado set to 1.
			    cmd.Parameters.AddWithValue("@Estado", 1);
			    cmd.Parameters.AddWithValue("@email", Email);

				// 9000 seconds, that is 150 minutes, before SqlClient abandons the call.
				cmd.CommandTimeout = 9000;
				// run the procedure
				cmd.ExecuteNonQuery();
			}
		}
    }
}
