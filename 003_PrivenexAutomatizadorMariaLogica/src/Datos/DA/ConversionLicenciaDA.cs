/*
 * Lists conversion requests with their state description and inserts new ones through BaseDA.
 * Insertar writes the generated ID back into the object it was given.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA
{
    /// <summary>Pedidos de conversión de licencia (tabla ConversionLicencia).</summary>
    public static class ConversionLicenciaDA
    {
        /// <summary>Conversiones, filtradas por cada argumento dado (ID, CUITs de despachante), la última primero.</summary>
        public static List<ConversionLicencia> Seleccionar(int? ConversionLicenciaID = null, List<string> CuitDespachantes = null)
        {
            // @ID is always sent, as NULL when no ID is given, so "@ID IS NULL OR c.ID = @ID"
            // turns the ID filter off without changing the SQL.
            var Parametros = new List<SqlParameter> { BaseDA.P("@ID", ConversionLicenciaID) };
            string Sql = "SELECT c.*, e.Descripcion FROM ConversionLicencia c LEFT JOIN EstadoConversionLicencia e ON e.ID = c.EstadoConversionLicenciaID " +
                "WHERE (@ID IS NULL OR c.ID = @ID)";
            // A null list means any despachante, but an empty list adds "IN (NULL)" and returns
            // nothing.
            if (CuitDespachantes != null)
                Sql += " AND c.CuitDespachante IN " + BaseDA.Lista(CuitDespachantes, "@Cuit", Parametros);
            // The LEFT JOIN keeps conversions with no matching state row, and their state text is
            // then null. ID and the state ID are cast, so a NULL in either throws.
            return BaseDA.Seleccionar(Sql + " ORDER BY c.ID DESC", L => new ConversionLicencia
            {
                ID = (int)BaseDA.Entero(L["ID"]), AutomatizadorMaria_DDTID = BaseDA.Entero(L["AutomatizadorMaria_DDTID"]),
                CuitDespachante = BaseDA.Texto(L["CuitDespachante"]), NroDespacho = BaseDA.Texto(L["NroDespacho"]), Subregimen = BaseDA.Texto(L["Subregimen"]),
                EstadoConversionLicenciaID = (int)BaseDA.Entero(L["EstadoConversionLicenciaID"]), EstadoConversionLicencia = BaseDA.Texto(L["Descripcion"]),
                Error = BaseDA.Texto(L["Error"]), Progreso = BaseDA.Entero(L["Progreso"]), DescripcionProgreso = BaseDA.Texto(L["DescripcionProgreso"]),
                UserId = BaseDA.Texto(L["UserId"])
            }, Parametros.ToArray());
        }

        /// <summary>Guarda el pedido y le pone su ID.</summary>
        public static void Insertar(ConversionLicencia Conversion)
        {
            // FechaCreado comes from NOW() in the database, not from the object. The object's ID
            // is set only after the insert and the ID query return.
            Conversion.ID = BaseDA.Insertar("INSERT INTO ConversionLicencia (AutomatizadorMaria_DDTID, CuitDespachante, NroDespacho, Subregimen, " +
                "EstadoConversionLicenciaID, Error, Progreso, DescripcionProgreso, UserId, FechaCreado) VALUES (@DDTID, @CuitDespachante, @NroDespacho, " +
                "@Subregimen, @EstadoID, @Error, @Progreso, @DescripcionProgreso, @UserId, NOW())",
                BaseDA.P("@DDTID", Conversion.AutomatizadorMaria_DDTID), BaseDA.P("@CuitDespachante", Conversion.CuitDespachante),
                BaseDA.P("@NroDespacho", Conversion.NroDespacho), BaseDA.P("@Subregimen", Conversion.Subregimen),
                BaseDA.P("@EstadoID", Conversion.EstadoConversionLicenciaID), BaseDA.P("@Error", Conversion.Error), BaseDA.P("@Progreso", Conversion.Progreso),
                BaseDA.P("@DescripcionProgreso", Conversion.DescripcionProgreso), BaseDA.P("@UserId", Conversion.UserId));
        }
    }
}
