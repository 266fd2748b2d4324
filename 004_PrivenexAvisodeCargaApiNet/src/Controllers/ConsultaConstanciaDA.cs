/*
 * Loads the comprobante rows stored for one CUIT value from the database named by the
 * CadenaConeccionSVMC app setting. ObtenerInformacionSVMC opens the connection and passes it to
 * ObtenerTablaAfipScrapComprobante, which runs sp_Load_AfipScrap_Comprobantes_By_Cuit with that
 * value and turns each returned row into an AfipScrapComprobante through LoadAfipScrapComprobante.
 * Errors raised after the connection opens are logged and reach the caller as a null list.
 */
namespace Privenex.AvisodeCargaApiNet.Controllers
{
	using System.Collections.Generic;
	using System.Configuration;
	using System.Data;
	using System.Data.SqlClient;
	using System;

	public static class ConsultaConstanciaDA
	{
		/// <summary>
		/// Expects an already open connection and leaves closing it to the caller. With no matching
		/// rows the loop never runs and an empty list, not null, is returned.
		/// </summary>
		private static List<AfipScrapComprobante> ObtenerTablaAfipScrapComprobante(SqlConnection sqlConnection, long CuitConsultado)
		{
			using(SqlCommand command  = new SqlCommand("sp_Load_AfipScrap_Comprobantes_By_Cuit", sqlConnection))
			{
				command.CommandType = CommandType.StoredProcedure;
				SqlDataReader dataReader = null;
				List<AfipScrapComprobante> afipScrapComprobanteList = new List<AfipScrapComprobante>();
				command.Parameters.AddWithValue("@CuitConsulta",CuitConsultado);

				// This executes the procedure once and discards the outcome; the rows in the list
				// come only from the second execution by ExecuteReader below.
				command.ExecuteNonQuery();

				using(SqlDataAdapter dataAdapter  = new SqlDataAdapter(command))
				{

					dataReader = command.ExecuteReader();
					while (dataReader.Read())
					{
						AfipScrapComprobante afipScrapComprobante = LoadAfipScrapComprobante(dataReader);
						afipScrapComprobanteList.Add(afipScrapComprobante);
					}

					return afipScrapComprobanteList;
				}

			}
		}

		
		/// <summary>
		/// Copies one reader row into a new object, looking each column up by name. Every column
		/// except GeneradorId maps DBNull to null. A DBNull GeneradorId makes Convert.ToInt32 throw
		/// InvalidCastException, and a column missing from the result set makes the indexer throw
		/// IndexOutOfRangeException; either one ends the whole load.
		/// </summary>
		private static AfipScrapComprobante LoadAfipScrapComprobante(SqlDataReader dr)
		{
			AfipScrapComprobante afipScrapComprobanteEntidadOut = new AfipScrapComprobante();
			afipScrapComprobanteEntidadOut.GeneradorId = Convert.ToInt32(dr["GeneradorId"]);
			afipScrapComprobanteEntidadOut.IdConsulta = Convert.IsDBNull(dr["IdConsulta"]) ? (decimal?)null : Convert.ToDecimal(dr["IdConsulta"]);
			afipScrapComprobanteEntidadOut.CuitConsulta = Convert.IsDBNull(dr["CuitConsulta"]) ? (decimal?)null : Convert.ToDecimal(dr["CuitConsulta"]);
			// If this column is a datetime, ToString formats it with the current culture, so the
			// text layout depends on the server's regional settings.
			afipScrapComprobanteEntidadOut.Fecha = Convert.IsDBNull(dr["Fecha"]) ? null : dr["Fecha"].ToString();
			// Convert.ToInt32 also accepts other numeric column types: a decimal is rounded half
			// to even (2.5 gives 2, 3.5 gives 4), and a value outside Int32 range throws
			// OverflowException.
			afipScrapComprobanteEntidadOut.Tipo = Convert.IsDBNull(dr["Tipo"]) ? (int?)null : Convert.ToInt32(dr["Tipo"]);
			afipScrapComprobanteEntidadOut.N1 = Convert.IsDBNull(dr["N1"]) ? null : dr["N1"].ToString();
			afipScrapComprobanteEntidadOut.PuntoVenta = Convert.IsDBNull(dr["PuntoVenta"]) ? (int?)null : Convert.ToInt32(dr["PuntoVenta"]);
			afipScrapComprobanteEntidadOut.NumeroDesde = Convert.IsDBNull(dr["NumeroDesde"]) ? (int?)null : Convert.ToInt32(dr["NumeroDesde"]);
			afipScrapComprobanteEntidadOut.NumeroHasta = Convert.IsDBNull(dr["NumeroHasta"]) ? (int?)null : Convert.ToInt32(dr["NumeroHasta"]);
			afipScrapComprobanteEntidadOut.N2 = Convert.IsDBNull(dr["N2"]) ? null : dr["N2"].ToString();
			afipScrapComprobanteEntidadOut.N3 = Convert.IsDBNull(dr["N3"]) ? null : dr["N3"].ToString();
			afipScrapComprobanteEntidadOut.CodigoAutorizacion = Convert.IsDBNull(dr["CodigoAutorizacion"]) ? null : dr["CodigoAutorizacion"].ToString();
			afipScrapComprobanteEntidadOut.N4 = Convert.IsDBNull(dr["N4"]) ? null : dr["N4"].ToString();
			afipScrapComprobanteEntidadOut.TipoDocumentoEmisor = Convert.IsDBNull(dr["TipoDocumentoEmisor"]) ? (int?)null : Convert.ToInt32(dr["TipoDocumentoEmisor"]);
			// Read as Int64, so a value such as 30000000000, which would overflow the Int32
			// conversions used elsewhere, still fits.
			afipScrapComprobanteEntidadOut.NumeroDocumentoEmisor = Convert.IsDBNull(dr["NumeroDocumentoEmisor"]) ? (long?)null : Convert.ToInt64(dr["NumeroDocumentoEmisor"]);
			afipScrapComprobanteEntidadOut.DenominacionReceptor = Convert.IsDBNull(dr["DenominacionReceptor"]) ? null : dr["DenominacionReceptor"].ToString();
			afipScrapComprobanteEntidadOut.TipoCambio = Convert.IsDBNull(dr["TipoCambio"]) ? (int?)null : Convert.ToInt32(dr["TipoCambio"]);
			afipScrapComprobanteEntidadOut.Moneda = Convert.IsDBNull(dr["Moneda"]) ? null : dr["Moneda"].ToString();
			afipScrapComprobanteEntidadOut.ImporteNetoGravado = Convert.IsDBNull(dr["ImporteNetoGravado"]) ? (decimal?)null : Convert.ToDecimal(dr["ImporteNetoGravado"]);
			afipScrapComprobanteEntidadOut.N5 = Convert.IsDBNull(dr["N5"]) ? null : dr["N5"].ToString();
			afipScrapComprobanteEntidadOut.ImporteNetoNoGravado = Convert.IsDBNull(dr["ImporteNetoNoGravado"]) ? (decimal?)null : Convert.ToDecimal(dr["ImporteNetoNoGravado"]);
			afipScrapComprobanteEntidadOut.N6 = Convert.IsDBNull(dr["N6"]) ? null : dr["N6"].ToString();
			afipScrapComprobanteEntidadOut.ImporteExento = Convert.IsDBNull(dr["ImporteExento"]) ? (decimal?)null : Convert.ToDecimal(dr["ImporteExento"]);
			afipScrapComprobanteEntidadOut.N7 = Convert.IsDBNull(dr["N7"]) ? null : dr["N7"].ToString();
			afipScrapComprobanteEntidadOut.OtrosTributos = Convert.IsDBNull(dr["OtrosTributos"]) ? (decimal?)null : Convert.ToDecimal(dr["OtrosTributos"]);
			afipScrapComprobanteEntidadOut.N8 = Convert.IsDBNull(dr["N8"]) ? null : dr["N8"].ToString();
			afipScrapComprobanteEntidadOut.ImporteIVA = Convert.IsDBNull(dr["ImporteIVA"]) ? (decimal?)null : Convert.ToDecimal(dr["ImporteIVA"]);
			afipScrapComprobanteEntidadOut.N9 = Convert.IsDBNull(dr["N9"]) ? null : dr["N9"].ToString();
			afipScrapComprobanteEntidadOut.ImporteOp = Convert.IsDBNull(dr["ImporteOp"]) ? (decimal?)null : Convert.ToDecimal(dr["ImporteOp"]);
			afipScrapComprobanteEntidadOut.N10 = Convert.IsDBNull(dr["N10"]) ? null : dr["N10"].ToString();
			return afipScrapComprobanteEntidadOut;


		}
		
		/// <summary>
		/// Returns the list, possibly empty, on success. When the query or the row mapping throws,
		/// it logs the message and the exception at Error level and returns null, so callers must
		/// treat null as failure, not as no data. Open sits outside the try, so connection failures
		/// throw to the caller.
		/// </summary>
		public static List<AfipScrapComprobante> ObtenerInformacionSVMC(long CuitConsultado)
		{
			var conectionString = ConfigurationManager.AppSettings["CadenaConeccionSVMC"];
			using (SqlConnection sqlConnection = new SqlConnection(conectionString))
			{
				sqlConnection.Open();				
				try
				{
					List<AfipScrapComprobante> resultado = ObtenerTablaAfipScrapComprobante(sqlConnection,CuitConsultado);
					return resultado;
				}
				catch (Exception ex)
				{
					Privenex.Util.Log.MyLog.getLog().Error("ObtenerInformacionSVMC Error: " + ex.Message, ex);
					return null;
				}
			}
		}


	}


}
