/*
 * Stores and reads cargo-notice and sub-account deposit records in SQL Server, always through
 * stored procedures, using a connection string read from the CadenaConeccion app setting on every
 * call. Each public bool write method opens its own connection and transaction, passes the
 * transaction to a private helper that builds and runs one procedure, then commits. An exception
 * from the helper or the commit rolls back, is logged at Info level and becomes false. Each
 * list-returning public method opens a connection and calls a private Obtener…Tabla helper, which
 * runs a procedure and maps each row with a public Load… method; an exception there becomes null.
 */
using Privenex.MyMaria.KitSock;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// Holds no fields. Every public method builds a new SqlConnection that its using block
    /// disposes, so no connection or transaction is shared between calls.
    /// </summary>
    public static class AvisoDeCargaDA
    {
        #region metodos publicos


        /// <summary>
        /// Sets the cancellation date of the notice for one dispatch number inside a single
        /// transaction. Returns true after a successful commit and false after a rollback. True
        /// only means the procedure ran; no affected-row count is checked, so a dispatch that
        /// matches nothing still returns true.
        /// </summary>
        public static bool ActualizarFechaCancelacionAvisoDespacho(string Despacho, string FechaCancelacion)
        {
            // The setting is read again on each call. A missing key gives null, and an
            // uninitialised connection string then throws at Open below, which is outside the try.
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // Open and BeginTransaction sit outside the try, so a connection failure is not
                // turned into false; it propagates to the caller as an exception.
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //actualiza la fecha de cancelacion del aviso de carga
                        ActualizarFechaAvisosdeCarga(0, Despacho, FechaCancelacion, transaction);
                        // The helper's command is bound to this transaction, so its update is kept
                        // only once Commit succeeds. A failure inside Commit itself also lands in
                        // the catch below.
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        // Rollback discards the one procedure call made on this transaction. The
                        // exception message is logged and replaced by false, so callers receive no
                        // exception detail.
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en ActualizarFechaCancelacionAviso:" + exc.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Records when the deposit notification e-mail was sent for the row keyed by Generadorid.
        /// It follows the same open, transaction, commit-or-rollback sequence as the cancellation
        /// update above.
        /// </summary>
        public static bool ActualizarFechaEnvioEmailDepositos_SubCuenta(long Generadorid, DateTime FechaEnvioNotificacion)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // This connection exists only for this one update, and the using block closes it
                // even when the catch returns false.
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //actualiza la fecha de envio del email
                        ActualizarFechaEnvioEmail_Depositos_SubCuenta(Generadorid, FechaEnvioNotificacion, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error enActualizarFechaEnvioEmail:" + exc.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the last-query timestamp for the configuration row Generadorid in its own
        /// transaction. As with the other updates, true means the procedure ran and committed, not
        /// that a row was changed.
        /// </summary>
        public static bool ActualizarFechaUltimaConsulta_DatosConsultaDepositosSCM(long Generadorid, DateTime FechaUltimaConsulta)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //actualiza la fecha de ultima consulta 
                        ActualizarFechaDatosConsultaDepositosSCM(Generadorid, FechaUltimaConsulta, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en InsertarAvisoDeCargaNoExitoso:" + exc.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Logs a notice that was rejected. The submitted AvisoDatos fields, the rejection text
        /// RtaAviso, the state read back in rtaGetOfic and the Origen label are written in one
        /// transaction. A null aviso, rtaGetOfic or rtaGetOfic.DespachoOficializado throws inside
        /// the try, which rolls back and yields false.
        /// </summary>
        public static bool InsertarAvisoDeCargaNoExitoso(AvisoDatos aviso, RespuestaDespachoOficializado rtaGetOfic, string RtaAviso, string Origen)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //inserta los datos del aviso de carga en la tabla 
                        InsertarAvisoNoExitoso(0, aviso, rtaGetOfic, RtaAviso, transaction, Origen);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en InsertarAvisoDeCargaNoExitoso:" + exc.Message);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a notice that was accepted, with identificadorAVC saved as its response code.
        /// InsertarAviso adds the fixed state text and the audit values to the row.
        /// </summary>
        public static bool InsertarAvisoDeCarga(AvisoDatos aviso, string identificadorAVC)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //inserta los datos del aviso de carga en la tabla 
                        InsertarAviso(0, aviso, identificadorAVC, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en InsertarAvisoDeCarga:" + exc.Message);
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Inserts one sub-account deposit and returns the new row id through insUpd.
        /// AduanaRegistro, CuitDespachante, CuitImportador and DepConSaldoPendiente come from the
        /// configuration row; the rest come from subCuenta. A null datosConsultaDepositosSCMActivos
        /// throws inside the try while the arguments are read.
        /// </summary>
        public static bool InsertarDepositoSubCuenta(out int insUpd, SubCuenta subCuenta, DatosConsultaDepositosSCMActivos datosConsultaDepositosSCMActivos)
        {
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                sqlConnection1.Open();
                using (SqlTransaction transaction = sqlConnection1.BeginTransaction())
                {
                    try
                    {
                        //inserta los datos del deposito de la sub cuenta en la tabla 
                        InsertarSubCuenta(out insUpd, subCuenta, datosConsultaDepositosSCMActivos.AduanaRegistro, datosConsultaDepositosSCMActivos.CuitDespachante, datosConsultaDepositosSCMActivos.CuitImportador, datosConsultaDepositosSCMActivos.DepConSaldoPendiente, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception exc)
                    {
                        // An out parameter must be assigned on every path. The exception may come
                        // before InsertarSubCuenta sets insUpd, for example while reading a null
                        // configuration row, so 0 marks the failure here.
                        insUpd = 0;
                        transaction.Rollback();
                        Privenex.Util.Log.MyLog.getLog().Info("Error en InsertarAvisoDeCarga:" + exc.Message);
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Recupera la información de la base de datos referida a los datos de los avisos de carga más recientes
        /// </summary>
        public static List<AvisodeCargaHistorico> ObtenerAvisosRecientes()
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            // Open is outside the try, so connection errors propagate. Only errors from running
            // the procedure or mapping rows are turned into null.
            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    //llamo a la funcion que devuelve la tabla de Avisos de Carga 
                    List<AvisodeCargaHistorico> tabla = ObtenerTablaAvisosdeRecientes(sqlConnection1);
                    // An empty list means the procedure returned no rows, while null means
                    // something failed, so callers have to tell the two apart.
                    return tabla;

                }
                catch (Exception)
                {
                    // The exception is discarded without logging, so a null result carries no
                    // reason.
                    return null;

                }
            }
        }


        /// <summary>
        /// Recupera la información de la base de datos referida a los datos de los avisos de carga activos
        /// </summary>
        public static List<AvisosdeCargaActivos> ObtenerAvisosdeCargaActivos(string CuitDespachante)
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            // As in the other read methods, only failures after Open are caught and turned into
            // null.
            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    //llamo a la funcion que devuelve la tabla de Avisos de Carga 
                    List<AvisosdeCargaActivos> tabla = ObtenerTablaAvisosdeCargaActivos(CuitDespachante, sqlConnection1);
                    return tabla;

                }
                catch (Exception)
                {
                    return null;

                }
            }
        }


        /// <summary>
        /// Recupera la información de la base de datos referida a los datos de los avisos de carga segun despacho y cuit del despachante
        /// </summary>
        public static List<AvisodeCargaHistorico> ObtenerHistoricodeAvisos(string CuitDespachante, string Despacho)
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    //llamo a la funcion que devuelve la tabla de avisos de carga 
                    List<AvisodeCargaHistorico> tabla = ObtenerTablaAvisosdeCargaAHistorico(CuitDespachante, Despacho, sqlConnection1);
                    return tabla;

                }
                catch (Exception)
                {
                    return null;

                }
            }
        }


        /// <summary>
        /// Returns the deposit query configuration rows. Each element has the long Generadorid key
        /// that the two date-update methods take, and it is the same object type that
        /// InsertarDepositoSubCuenta reads its four values from.
        /// </summary>
        public static List<DatosConsultaDepositosSCMActivos> ObtenerDatosConsultaDepositosSCM()
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    //llamo a la funcion que devuelve la tabla de datos 
                    List<DatosConsultaDepositosSCMActivos> tabla = ObtenerTablaDatosConsultaDepositosSCM(sqlConnection1);
                    return tabla;

                }
                catch (Exception)
                {
                    return null;
                }
            }

        }


        /// <summary>
        /// Lists notices near their expiry. Which rows qualify, and the minutes-to-expiry figure on
        /// each, are decided by the procedure, not by this code.
        /// </summary>
        public static List<AvisodeCargaPendiente> ObtenerAvisosProximosAVencer()
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    //llamo a la funcion que devuelve la tabla de avisos a vencer 
                    List<AvisodeCargaPendiente> tabla = ObtenerTablaAvisosdeCargaAVencer(sqlConnection1);
                    return tabla;

                }
                catch (Exception)
                {
                    return null;

                }
            }

        }


        /// <summary>
        /// Maps the current reader row without advancing it. Each column is copied only when it is
        /// not DBNull, so a NULL leaves that property as the new object initialised it. A column
        /// name missing from the result set makes the indexer throw IndexOutOfRangeException, which
        /// the calling list method turns into null.
        /// </summary>
        public static AvisodeCargaPendiente LoadAvisodeCargaPendiente(SqlDataReader dr)
        {
            //Cargo un objeto del tipo AvisodeCargaPendiente con los datos de la consulta
            AvisodeCargaPendiente obj = new AvisodeCargaPendiente();

            // The indexer looks up names case-sensitively first and then case-insensitively, so
            // the lowercase cuitdespachante here still matches a column spelled CuitDespachante.
            if (!(Convert.IsDBNull(dr["cuitdespachante"])))
            {
                obj.CuitDespachante = dr["cuitdespachante"].ToString();
            }

            if (!(Convert.IsDBNull(dr["despacho"])))
            {
                obj.despacho = dr["despacho"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaAviso"])))
            {
                // Convert.ToDateTime returns a DateTime value unchanged and parses a string with
                // the current culture, so the outcome depends on the column's SQL type.
                obj.FechaAviso = Convert.ToDateTime(dr["FechaAviso"]);
            }

            if (!(Convert.IsDBNull(dr["HoraAviso"])))
            {
                // HoraAviso is always kept as text. For a SQL time value, ToString prints the
                // TimeSpan, so 14:30 becomes "14:30:00".
                obj.HoraAviso = dr["HoraAviso"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Calle"])))
            {
                obj.Calle = dr["Calle"].ToString();
            }

            if (!(Convert.IsDBNull(dr["NroPuerta"])))
            {
                obj.NroPuerta = dr["NroPuerta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Localidad"])))
            {
                obj.Localidad = dr["Localidad"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Observacion"])))
            {
                obj.Observacion = dr["Observacion"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Telefono"])))
            {
                obj.Telefono = dr["Telefono"].ToString();
            }

            if (!(Convert.IsDBNull(dr["CodigoRta"])))
            {
                obj.CodigoRta = dr["CodigoRta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaVtoAprox"])))
            {
                obj.FechaVtoAprox = Convert.ToDateTime(dr["FechaVtoAprox"]);
            }

            if (!(Convert.IsDBNull(dr["MinutosAlVencimientoAprox"])))
            {
                // Convert.ToInt32 accepts any numeric column. A decimal is rounded to the nearest
                // integer with ties to even, so 90.5 becomes 90 and 91.5 becomes 92. A value
                // outside the Int32 range throws OverflowException.
                obj.MinutosAlVencimientoAprox = Convert.ToInt32(dr["MinutosAlVencimientoAprox"]);
            }

            if (!(Convert.IsDBNull(dr["Aduana"])))
            {
                obj.Aduana = dr["Aduana"].ToString();
            }

            return obj;
        }


        /// <summary>
        /// Uses the same DBNull-skipping mapping as LoadAvisodeCargaPendiente, but it reads
        /// FechaConsultaCancelacion and Estado instead of the expiry columns. It serves both the
        /// history list and the recent list, so both procedures have to return every column named
        /// here, even when the value is NULL.
        /// </summary>
        public static AvisodeCargaHistorico LoadAvisodeCargaHistorico(SqlDataReader dr)
        {
            //Cargo un objeto del tipo AvisodeCargaHistorico con los datos de la consulta
            AvisodeCargaHistorico obj = new AvisodeCargaHistorico();

            if (!(Convert.IsDBNull(dr["CuitDespachante"])))
            {
                obj.CuitDespachante = dr["CuitDespachante"].ToString();
            }

            if (!(Convert.IsDBNull(dr["despacho"])))
            {
                obj.despacho = dr["despacho"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaAviso"])))
            {
                obj.FechaAviso = Convert.ToDateTime(dr["FechaAviso"]);
            }

            if (!(Convert.IsDBNull(dr["HoraAviso"])))
            {
                obj.HoraAviso = dr["HoraAviso"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Calle"])))
            {
                obj.Calle = dr["Calle"].ToString();
            }

            if (!(Convert.IsDBNull(dr["NroPuerta"])))
            {
                obj.NroPuerta = dr["NroPuerta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Localidad"])))
            {
                obj.Localidad = dr["Localidad"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Observacion"])))
            {
                obj.Observacion = dr["Observacion"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Telefono"])))
            {
                obj.Telefono = dr["Telefono"].ToString();
            }

            if (!(Convert.IsDBNull(dr["CodigoRta"])))
            {
                obj.CodigoRta = dr["CodigoRta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaConsultaCancelacion"])))
            {
                obj.FechaConsultaCancelacion = Convert.ToDateTime(dr["FechaConsultaCancelacion"]);
            }

            if (!(Convert.IsDBNull(dr["Estado"]))) { obj.Estado = dr["Estado"].ToString(); }

            return obj;
        }

        /// <summary>
        /// Reads the same columns as LoadAvisodeCargaHistorico except Estado, so the active-notices
        /// result set needs no Estado column.
        /// </summary>
        public static AvisosdeCargaActivos LoadAvisosdeCargaActivos(SqlDataReader dr)
        {
            //Cargo un objeto del tipo AvisosdeCargaActivos con los datos de la consulta
            AvisosdeCargaActivos obj = new AvisosdeCargaActivos();

            if (!(Convert.IsDBNull(dr["CuitDespachante"])))
            {
                obj.CuitDespachante = dr["CuitDespachante"].ToString();
            }

            if (!(Convert.IsDBNull(dr["despacho"])))
            {
                obj.despacho = dr["despacho"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaAviso"])))
            {
                obj.FechaAviso = Convert.ToDateTime(dr["FechaAviso"]);
            }

            if (!(Convert.IsDBNull(dr["HoraAviso"])))
            {
                obj.HoraAviso = dr["HoraAviso"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Calle"])))
            {
                obj.Calle = dr["Calle"].ToString();
            }

            if (!(Convert.IsDBNull(dr["NroPuerta"])))
            {
                obj.NroPuerta = dr["NroPuerta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Localidad"])))
            {
                obj.Localidad = dr["Localidad"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Observacion"])))
            {
                obj.Observacion = dr["Observacion"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Telefono"])))
            {
                obj.Telefono = dr["Telefono"].ToString();
            }

            if (!(Convert.IsDBNull(dr["CodigoRta"])))
            {
                obj.CodigoRta = dr["CodigoRta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["FechaConsultaCancelacion"])))
            {
                obj.FechaConsultaCancelacion = Convert.ToDateTime(dr["FechaConsultaCancelacion"]);
            }

            return obj;
        }


        #endregion

        #region metodos de base de datos avisos

        /// <summary>
        /// Obtiene una lista con los datos de los avisos proximos a vencer
        /// </summary>
        /// <returns>lista de avisos</returns>
        private static List<AvisodeCargaPendiente> ObtenerTablaAvisosdeCargaAVencer(SqlConnection sqlConnection)
        {
            //seteo los parametro del procedimiento almacenado para obtener los datos
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeCargaAVencer", sqlConnection))
            {
                // StoredProcedure makes the command text a procedure name, so parameters are bound
                // by name and are never spliced into SQL text.
                cmd.CommandType = CommandType.StoredProcedure;

                SqlDataReader sqlReader = null;

                //lista donde guardo los elementos qeu voy obteniendo de la consulta
                List<AvisodeCargaPendiente> arrayRetiros = new List<AvisodeCargaPendiente>();

                cmd.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // The reader runs on the connection the public caller opened. The loop reads
                    // to the end of the result, adding one object per row.
                    sqlReader = cmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // Rows are appended in the order the procedure returns them; nothing is
                        // sorted or de-duplicated here.
                        AvisodeCargaPendiente retiro = LoadAvisodeCargaPendiente(sqlReader);
                        arrayRetiros.Add(retiro);
                    }
                }

                //devuelvo la lista
                return arrayRetiros;
            }

        }

        /// <summary>
        /// Obtiene una lista con los datos historicos de los avisos de carga
        /// </summary>
        /// <returns>lista de avisos</returns>
        private static List<AvisodeCargaHistorico> ObtenerTablaAvisosdeCargaAHistorico(string CuitDespachante, string Despacho, SqlConnection sqlConnection)
        {
            //seteo los parametro del procedimiento almacenado para obtener los datos
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeCargaHistorico", sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // AddWithValue infers the SQL type from the .NET value, so both strings are sent
                // as NVarChar. A null argument leaves the parameter with no value, which SqlClient
                // treats as not supplied, so the procedure's default applies or the call fails.
                cmd.Parameters.AddWithValue("@CuitDespachante", CuitDespachante);
                cmd.Parameters.AddWithValue("@Despacho", Despacho);

                SqlDataReader sqlReader = null;

                //lista donde guardo los elementos qeu voy obteniendo de la consulta
                List<AvisodeCargaHistorico> arrayRetiros = new List<AvisodeCargaHistorico>();

                cmd.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    sqlReader = cmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        AvisodeCargaHistorico retiro = LoadAvisodeCargaHistorico(sqlReader);
                        arrayRetiros.Add(retiro);
                    }
                }

                //devuelvo la lista
                return arrayRetiros;
            }

        }


        /// <summary>
        /// Maps one deposit query configuration row, skipping DBNull columns like the other
        /// loaders. An absent Generadorid leaves that key as the new object initialised it.
        /// </summary>
        public static DatosConsultaDepositosSCMActivos LoadDatosConsultaDepositosSCM(SqlDataReader dr)
        {
            //Cargo un objeto del tipo DatosConsultaDepositosSCMActivos con los datos de la consulta
            DatosConsultaDepositosSCMActivos obj = new DatosConsultaDepositosSCMActivos();

            if (!(Convert.IsDBNull(dr["Generadorid"])))
            {
                // Convert.ToInt64 takes the numeric value directly, so a decimal id such as 42.0
                // becomes 42.
                obj.Generadorid = Convert.ToInt64(dr["Generadorid"]);
            }

            if (!(Convert.IsDBNull(dr["AduanaConexion"])))
            {
                obj.AduanaConexion = dr["AduanaConexion"].ToString();
            }

            if (!(Convert.IsDBNull(dr["AduanaRegistro"])))
            {
                obj.AduanaRegistro = dr["AduanaRegistro"].ToString();
            }

            if (!(Convert.IsDBNull(dr["CuitDespachante"])))
            {
                obj.CuitDespachante = dr["CuitDespachante"].ToString();
            }

            if (!(Convert.IsDBNull(dr["CuitImportador"])))
            {
                obj.CuitImportador = dr["CuitImportador"].ToString();
            }

            if (!(Convert.IsDBNull(dr["DepConSaldoPendiente"])))
            {
                obj.DepConSaldoPendiente = dr["DepConSaldoPendiente"].ToString();
            }

            if (!(Convert.IsDBNull(dr["TipoSubcuenta"])))
            {
                obj.TipoSubcuenta = dr["TipoSubcuenta"].ToString();
            }

            if (!(Convert.IsDBNull(dr["Habilitado"])))
            {
                // Habilitado is printed as text first and then parsed, so the stored value must
                // print as an integer. 1 gives "1" and then 1L, while text such as "abc" throws
                // FormatException and the list call returns null.
                obj.Habilitado = Convert.ToInt64(dr["Habilitado"].ToString());
            }

            if (!(Convert.IsDBNull(dr["FechaUltimaConsulta"])))
            {
                obj.FechaUltimaConsulta = Convert.ToDateTime(dr["FechaUltimaConsulta"]);
            }

            if (!(Convert.IsDBNull(dr["DireccionEmail"])))
            {
                obj.DireccionEmail = dr["DireccionEmail"].ToString();
            }

            return obj;
        }
        /// <summary>
        /// Obtiene una lista con los datos para consultar deposito sub cuenta marcha blanca
        /// </summary>
        /// <returns>lista de datos</returns>
        private static List<DatosConsultaDepositosSCMActivos> ObtenerTablaDatosConsultaDepositosSCM(SqlConnection sqlConnection)
        {
            //seteo los parametro del procedimiento almacenado para obtener los datos
            using (SqlCommand cmd = new SqlCommand("sp_DatosConsultaDepositosSCM_Activos", sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlDataReader sqlReader = null;

                //lista donde guardo los elementos qeu voy obteniendo de la consulta
                List<DatosConsultaDepositosSCMActivos> arrayDatos = new List<DatosConsultaDepositosSCMActivos>();

                cmd.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    sqlReader = cmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // Every row the procedure returns is kept, whatever its Habilitado value;
                        // no filtering happens here.
                        DatosConsultaDepositosSCMActivos retiro = LoadDatosConsultaDepositosSCM(sqlReader);

                        arrayDatos.Add(retiro);
                    }
                }

                //devuelvo la lista
                return arrayDatos;
            }

        }

        /// <summary>
        /// Obtiene una lista con los datos de los avisos de carga activos
        /// </summary>
        /// <returns>lista de avisos</returns>
        private static List<AvisosdeCargaActivos> ObtenerTablaAvisosdeCargaActivos(string CuitDespachante, SqlConnection sqlConnection)
        {
            //seteo los parametro del procedimiento almacenado para obtener los datos
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeCargaActivos", sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // Only CuitDespachante filters this procedure; unlike the history query, no
                // dispatch number is sent.
                cmd.Parameters.AddWithValue("@CuitDespachante", CuitDespachante);

                SqlDataReader sqlReader = null;

                //lista donde guardo los elementos qeu voy obteniendo de la consulta
                List<AvisosdeCargaActivos> arrayRetiros = new List<AvisosdeCargaActivos>();

                cmd.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    sqlReader = cmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        AvisosdeCargaActivos retiro = LoadAvisosdeCargaActivos(sqlReader);
                        arrayRetiros.Add(retiro);
                    }
                }

                return arrayRetiros;
            }
        }


        /// <summary>
        /// Obtiene una lista con los datos de los avisos de carga recientes
        /// </summary>
        /// <returns>lista de avisos</returns>
        private static List<AvisodeCargaHistorico> ObtenerTablaAvisosdeRecientes(SqlConnection sqlConnection)
        {
            //seteo los parametro del procedimiento almacenado para obtener los datos
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeRecientementeRealizados", sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlDataReader sqlReader = null;

                //lista donde guardo los elementos qeu voy obteniendo de la consulta
                List<AvisodeCargaHistorico> arrayRetiros = new List<AvisodeCargaHistorico>();

                cmd.ExecuteNonQuery();

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    sqlReader = cmd.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        // Recent notices reuse the AvisodeCargaHistorico mapper, so this procedure
                        // also has to return the FechaConsultaCancelacion and Estado columns.
                        AvisodeCargaHistorico retiro = LoadAvisodeCargaHistorico(sqlReader);
                        arrayRetiros.Add(retiro);
                    }
                }

                //devuelvo la lista
                return arrayRetiros;
            }

        }


        /// <summary>
        /// Returns true when the VersionBD procedure runs and yields at least one row. The version
        /// text itself is dropped.
        /// </summary>
        public static bool ObtenerVersion()
        {
            //obtengo la cadena de coneccion del webconfig
            string sqlConnection = ConfigurationManager.AppSettings["CadenaConeccion"];

            using (SqlConnection sqlConnection1 = new SqlConnection(sqlConnection))
            {
                // abro la conexión 
                sqlConnection1.Open();

                try
                {
                    ObtenerVersionBD(sqlConnection1);

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills a DataTable from VersionBD and returns the first column of the first row as text.
        /// An empty result makes Rows[0] throw IndexOutOfRangeException, which ObtenerVersion turns
        /// into false. A NULL cell gives String.Empty through DBNull.ToString.
        /// </summary>
        private static string ObtenerVersionBD(SqlConnection sqlConnection)
        {
            using (SqlCommand cmd = new SqlCommand("VersionBD", sqlConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.ExecuteNonQuery();
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dtVersion = new DataTable();
                    // Fill finds the connection already open and leaves it open, so the caller's
                    // using block is what closes it.
                    adapter.Fill(dtVersion);

                    string version = dtVersion.Rows[0][0].ToString();

                    return version;
                }
            }
        }

        /// <summary>
        /// Runs the cancellation-date update on the caller's connection and transaction. SqlCommand
        /// requires the transaction to be attached whenever its connection has one pending; without
        /// it, execution throws.
        /// </summary>
        private static void ActualizarFechaAvisosdeCarga(int InsUpd, string Despacho, string FechaCancelacion, SqlTransaction transaction)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("sp_ActualizarFechaCancelacionAvisodeCarga_Upd", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // A variable-length output parameter needs an explicit Size; 255 here lets the
                // procedure return up to 255 characters in @Control.
                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                cmd.Parameters.AddWithValue("@Despacho", Despacho);
                // FechaCancelacion is a string, so it is sent as NVarChar, and any conversion to a
                // date is left to the server.
                cmd.Parameters.AddWithValue("@FechaCancelacion", FechaCancelacion);

                // CommandTimeout is in seconds, so 9000 s is 2.5 hours before SqlClient cancels
                // the call and throws. The public caller then rolls back and returns false.
                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();
            }
        }


        private static void ActualizarFechaDatosConsultaDepositosSCM(long Generadorid, DateTime FechaUltimaConsulta, SqlTransaction transaction)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("sp_ActualizarFechaUltimaConsulta_DatosConsultaDepositosSCM_Upd", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                cmd.Parameters.AddWithValue("@Generadorid", Generadorid);
                // FechaUltimaConsulta goes as a DateTime parameter, so no text parsing is
                // involved, unlike the cancellation update.
                cmd.Parameters.AddWithValue("@FechaUltimaConsulta", FechaUltimaConsulta);

                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();
            }
        }

        private static void ActualizarFechaEnvioEmail_Depositos_SubCuenta(long Generadorid, DateTime FechaEnvioNotificacion, SqlTransaction transaction)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("sp_ActualizarFechaEnvioEmail_Depositos_SubCuenta_Upd", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                // Generadorid is a long, so AddWithValue sends it as BigInt. The timestamp is sent
                // as a DateTime.
                cmd.Parameters.AddWithValue("@Generadorid", Generadorid);
                cmd.Parameters.AddWithValue("@FechaEnvioNotificacion", FechaEnvioNotificacion);

                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds the failed-notice insert from the full notice plus what the official-dispatch
        /// lookup reported. rtaGetOfic.DespachoOficializado is dereferenced three times, so it has
        /// to be non-null.
        /// </summary>
        private static void InsertarAvisoNoExitoso(int insUpd, AvisoDatos aviso, RespuestaDespachoOficializado rtaGetOfic, string RtaAviso, SqlTransaction transaction, string Origen)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeCargaNoExitosos_Ins", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                // @Generadorid is a Decimal output that the procedure fills. This method returns
                // nothing, so the value stays in the parameter.
                SqlParameter Generadorid = new SqlParameter("@Generadorid", System.Data.SqlDbType.Decimal);
                Generadorid.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Generadorid);

                // Creadopor and Modificadopor are always 1. The two timestamps come from separate
                // local-time DateTime.Now calls, so Creadoel and Modificadoel can differ by a few
                // ticks.
                cmd.Parameters.AddWithValue("@Creadopor", 1);
                cmd.Parameters.AddWithValue("@Creadoel", System.DateTime.Now);
                cmd.Parameters.AddWithValue("@Modificadopor", 1);
                cmd.Parameters.AddWithValue("@Modificadoel", System.DateTime.Now);
                // Any of these AvisoDatos properties holding a C# null is sent as a parameter with
                // no value, which SqlClient omits, so the procedure's default applies or the call
                // fails.
                cmd.Parameters.AddWithValue("@CuitDespachante", aviso.CuitDespachante);
                cmd.Parameters.AddWithValue("@Despacho", aviso.Despacho);
                cmd.Parameters.AddWithValue("@FechaAviso", aviso.FechaAviso);
                cmd.Parameters.AddWithValue("@HoraAviso", aviso.HoraAviso);
                cmd.Parameters.AddWithValue("@Calle", aviso.Calle);
                cmd.Parameters.AddWithValue("@NroPuerta", aviso.NroPuerta);
                cmd.Parameters.AddWithValue("@Localidad", aviso.Localidad);
                cmd.Parameters.AddWithValue("@Observacion", aviso.Observacion);
                cmd.Parameters.AddWithValue("@Telefono", aviso.Telefono);
                cmd.Parameters.AddWithValue("@MotivoRechazoAviso", RtaAviso);
                cmd.Parameters.AddWithValue("@EstadoConsultado", rtaGetOfic.DespachoOficializado.Estado);
                cmd.Parameters.AddWithValue("@FechaAVCConsultada", rtaGetOfic.DespachoOficializado.FechaAVC);
                cmd.Parameters.AddWithValue("@IdentificadorAVCConsultado", rtaGetOfic.DespachoOficializado.IdentificadorAVC);
                cmd.Parameters.AddWithValue("@Origen", Origen);

                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();
            }
        }

        private static bool InsertarSubCuenta(out int insUpd, SubCuenta subCuenta, string AduanaRegistro, string CuitDespachante, string CuitImportador, string DepConSaldoPendiente,SqlTransaction transaction)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("SP_Depositos_SubCuenta_Ins", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                SqlParameter Generadorid = new SqlParameter("@Generadorid", System.Data.SqlDbType.Decimal);
                Generadorid.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Generadorid);

                cmd.Parameters.AddWithValue("@Creadopor", 1);
                cmd.Parameters.AddWithValue("@Creadoel", DateTime.Now);
                cmd.Parameters.AddWithValue("@Modificadopor", 1);
                cmd.Parameters.AddWithValue("@Modificadoel", DateTime.Now);

                cmd.Parameters.AddWithValue("@AduanaRegistro", AduanaRegistro);
                cmd.Parameters.AddWithValue("@CuitDespachante", CuitDespachante);
                cmd.Parameters.AddWithValue("@CuitImportador", CuitImportador);
                cmd.Parameters.AddWithValue("@DepConSaldoPendiente", DepConSaldoPendiente);

                // The SubCuenta properties go under different procedure names: MedioDeposito as
                // @MedioDepositado, NroDeposito as @NumeroDeposito, ImporteDeposito as @Importe
                // and SaldoPendienteAfectacion as @Saldo.
                cmd.Parameters.AddWithValue("@TipoSubcuenta", subCuenta.TipoSubCuenta);
                cmd.Parameters.AddWithValue("@FechaAcreditacion", subCuenta.FechaAcreditacion);
                cmd.Parameters.AddWithValue("@MedioDepositado", subCuenta.MedioDeposito);
                cmd.Parameters.AddWithValue("@NumeroDeposito", subCuenta.NroDeposito);
                cmd.Parameters.AddWithValue("@Importe", subCuenta.ImporteDeposito);
                cmd.Parameters.AddWithValue("@Saldo", subCuenta.SaldoPendienteAfectacion);

                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();

                // The Decimal output is only available after ExecuteNonQuery. Convert.ToInt32
                // turns 1500 into 1500, throws OverflowException above 2,147,483,647, and throws
                // InvalidCastException for DBNull. Either exception reaches
                // InsertarDepositoSubCuenta after the insert ran, and its rollback then removes
                // the row.
                insUpd = Convert.ToInt32(Generadorid.Value);

                return true;
            }
        }



        private static void InsertarAviso(int insUpd, AvisoDatos aviso, string identificadorAVC, SqlTransaction transaction)
        {
            //seteo los parametro del procedimiento almacenado
            using (SqlCommand cmd = new SqlCommand("sp_AvisosdeCarga_Ins", transaction.Connection, transaction))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                SqlParameter Control = new SqlParameter("@Control", System.Data.SqlDbType.NVarChar, 255);
                Control.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Control);

                SqlParameter Generadorid = new SqlParameter("@Generadorid", System.Data.SqlDbType.Decimal);
                Generadorid.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(Generadorid);

                cmd.Parameters.AddWithValue("@Creadopor", 1);
                cmd.Parameters.AddWithValue("@Creadoel", System.DateTime.Now);
                cmd.Parameters.AddWithValue("@Modificadopor", 1);
                cmd.Parameters.AddWithValue("@Modificadoel", System.DateTime.Now);
                cmd.Parameters.AddWithValue("@CuitDespachante", aviso.CuitDespachante);
                cmd.Parameters.AddWithValue("@Despacho", aviso.Despacho);
                cmd.Parameters.AddWithValue("@FechaAviso", aviso.FechaAviso);
                cmd.Parameters.AddWithValue("@HoraAviso", aviso.HoraAviso);
                cmd.Parameters.AddWithValue("@Calle", aviso.Calle);
                cmd.Parameters.AddWithValue("@NroPuerta", aviso.NroPuerta);
                cmd.Parameters.AddWithValue("@Localidad", aviso.Localidad);
                cmd.Parameters.AddWithValue("@Observacion", aviso.Observacion);
                cmd.Parameters.AddWithValue("@Telefono", aviso.Telefono);
                cmd.Parameters.AddWithValue("@Estado", "Envio ok");
                cmd.Parameters.AddWithValue("@CodigoRta", identificadorAVC);

                // As in every write helper here, the 9000-second timeout lets a slow insert hold
                // the caller's transaction open for up to 2.5 hours.
                cmd.CommandTimeout = 9000;
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

    }
}
