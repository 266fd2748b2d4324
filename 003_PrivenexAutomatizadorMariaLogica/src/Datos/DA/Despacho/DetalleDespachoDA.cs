/*
 * Reads and deletes the detail rows of one despacho. DetalleDA does the shared work: a SELECT *
 * filtered by AutomatizadorMaria_DDTID and ordered by ID, and a DELETE by that column, with the
 * table name placed into the SQL text. Each public class fixes one table and, for reads, maps the
 * columns it needs into its model. Clearing a despacho means calling each class's
 * EliminarPorDespacho; none calls another, and each runs on its own connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA.Despacho
{
    /// <summary>Filas de un despacho (tablas AutomatizadorMaria_XXX, ligadas por AutomatizadorMaria_DDTID).</summary>
    internal static class DetalleDA
    {
        public static List<T> Seleccionar<T>(string Tabla, int? ADTDID, System.Func<SqlDataReader, T> Cargar)
        {
            // SQL parameters can't stand for table names, so the name is concatenated and callers
            // pass fixed names. A null ID matches every despacho: ADTDID 7 returns despacho 7's
            // rows, while null returns the whole table.
            return BaseDA.Seleccionar("SELECT * FROM " + Tabla + " WHERE (@ID IS NULL OR AutomatizadorMaria_DDTID = @ID) ORDER BY ID", Cargar, BaseDA.P("@ID", ADTDID));
        }

        public static void EliminarPorDespacho(string Tabla, int DespachoID)
        {
            // The ID is required here, so a delete never targets every despacho the way a null ID
            // does in Seleccionar.
            BaseDA.Ejecutar("DELETE FROM " + Tabla + " WHERE AutomatizadorMaria_DDTID = @ID", BaseDA.P("@ID", DespachoID));
        }
    }

    public static class Item_ART_DA
    {
        public static List<AutomatizadorMaria_ART> Seleccionar(int? ADTDID = null)
        {
            // Only the listed columns are loaded. A NULL ID throws on the int cast, and NULL text
            // columns become null.
            return DetalleDA.Seleccionar("AutomatizadorMaria_ART", ADTDID, L => new AutomatizadorMaria_ART
            {
                ID = (int)BaseDA.Entero(L["ID"]), NART = BaseDA.Texto(L["NART"]), NARTEXT = BaseDA.Texto(L["NARTEXT"]), LISTA = BaseDA.Texto(L["LISTA"]),
                CARTPAYORI = BaseDA.Texto(L["CARTPAYORI"]), CARTPAYPRC = BaseDA.Texto(L["CARTPAYPRC"]), IESPNCE = BaseDA.Texto(L["IESPNCE"])
            });
        }

        /// <summary>
        /// Deletes every ART row of the despacho.
        /// </summary>
        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_ART", DespachoID); }
    }

    public static class Despacho_InformacionComplementaria_CPL_DA
    {
        public static List<AutomatizadorMaria_CPL> Seleccionar(int? ADTDID = null)
        {
            // CPL rows load only NART and CCPL, without their ID.
            return DetalleDA.Seleccionar("AutomatizadorMaria_CPL", ADTDID, L => new AutomatizadorMaria_CPL { NART = BaseDA.Texto(L["NART"]), CCPL = BaseDA.Texto(L["CCPL"]) });
        }

        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_CPL", DespachoID); }
    }

    public static class Item_Ventajas_SRG_DA
    {
        public static List<AutomatizadorMaria_SRG> Seleccionar(int? ADTDID = null)
        {
            // SRG rows load only NART and CSRG.
            return DetalleDA.Seleccionar("AutomatizadorMaria_SRG", ADTDID, L => new AutomatizadorMaria_SRG { NART = BaseDA.Texto(L["NART"]), CSRG = BaseDA.Texto(L["CSRG"]) });
        }

        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_SRG", DespachoID); }
    }

    public static class Despacho_Bultos_BUL_DA
    {
        public static List<AutomatizadorMaria_BUL> Seleccionar(int? ADTDID = null)
        {
            // BUL rows load only their ID.
            return DetalleDA.Seleccionar("AutomatizadorMaria_BUL", ADTDID, L => new AutomatizadorMaria_BUL { ID = (int)BaseDA.Entero(L["ID"]) });
        }

        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_BUL", DespachoID); }
    }

    public static class Despacho_Documentos_DVD_DA
    {
        public static List<AutomatizadorMaria_DVD> Seleccionar(int? ADTDID = null)
        {
            // DVD rows load ID and the two document codes.
            return DetalleDA.Seleccionar("AutomatizadorMaria_DVD", ADTDID, L => new AutomatizadorMaria_DVD
            {
                ID = (int)BaseDA.Entero(L["ID"]), CDVDDOC = BaseDA.Texto(L["CDVDDOC"]), CDVDPRSDOC = BaseDA.Texto(L["CDVDPRSDOC"])
            });
        }

        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_DVD", DespachoID); }
    }

    public static class Despacho_CuentasTerceros_TRC_DA
    {
        public static List<AutomatizadorMaria_TRC> Seleccionar(int? ADTDID = null)
        {
            // TRC rows load only their ID.
            return DetalleDA.Seleccionar("AutomatizadorMaria_TRC", ADTDID, L => new AutomatizadorMaria_TRC { ID = (int)BaseDA.Entero(L["ID"]) });
        }
    }

    public static class Despacho_IEXTS_DA
    {
        public static List<AutomatizadorMaria_IEXTS> Seleccionar(int? DespachoID = null)
        {
            // The parameter is named DespachoID but filters the same AutomatizadorMaria_DDTID
            // column, and only REF is loaded.
            return DetalleDA.Seleccionar("AutomatizadorMaria_IEXTS", DespachoID, L => new AutomatizadorMaria_IEXTS { REF = BaseDA.Texto(L["REF"]) });
        }

        public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_IEXTS", DespachoID); }
    }

    /// <summary>Documentos que el proveedor debe presentar por ítem (tabla Despacho_Documentos).</summary>
    public static class Despacho_DocumentosDA
    {
        /// <summary>
        /// The ID is required, so this never lists the documents of every despacho. The table still
        /// needs the AutomatizadorMaria_DDTID column that DetalleDA filters on.
        /// </summary>
        public static List<Despacho_Documento> Seleccionar(int DespachoID)
        {
            return DetalleDA.Seleccionar("Despacho_Documentos", DespachoID, L => new Despacho_Documento
            {
                ID = (int)BaseDA.Entero(L["ID"]), NARTTEXT = BaseDA.Texto(L["NARTTEXT"]), DOCUMENTO = BaseDA.Texto(L["DOCUMENTO"]),
                DESCRIPT = BaseDA.Texto(L["DESCRIPT"]), TAG = BaseDA.Texto(L["TAG"])
            });
        }
    }

    /// <summary>
    /// The classes from here on only delete, each from one fixed AutomatizadorMaria_ table.
    /// Separate calls run on separate connections, so a failure midway leaves the earlier tables
    /// already emptied.
    /// </summary>
    public static class Item_Subitems_SBT_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_SBT", DespachoID); } }
    public static class Item_Liquidacion_LQA_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_LQA", DespachoID); } }
    public static class Despacho_Pagos_LPP_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_LPP", DespachoID); } }
    public static class Despacho_LiquidacionTotal_LIT_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_LIT", DespachoID); } }
    public static class Despacho_Impresion_IMP_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_IMP", DespachoID); } }
    public static class Despacho_JurisdiccionesIngresosBrutos_DIB_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_DIB", DespachoID); } }
    public static class Despacho_DiasNoHabiles_DHA_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_DHA", DespachoID); } }
    public static class Despacho_Cancelaciones_DCN_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_DCN", DespachoID); } }
    public static class Despacho_IngresosBrutos_CIB_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_CIB", DespachoID); } }
    public static class Despacho_DocumentosPresentar_CCM_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_CCM", DespachoID); } }
    public static class Despacho_TPR_DA { public static void EliminarPorDespacho(int DespachoID) { DetalleDA.EliminarPorDespacho("AutomatizadorMaria_TPR", DespachoID); } }
}
