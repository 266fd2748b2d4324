/*
 * Reads and writes HistorialAcciones rows for a DDT: SeleccionarUltimo returns the newest matching
 * row, and Insertar adds a new one.
 */
using System.Linq;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA
{
    /// <summary>Historial de acciones del automatizador sobre los despachos (tabla HistorialAcciones).</summary>
    public static class HistorialAccionDA
    {
        /// <summary>Última acción del despacho; salvo que se pida lo contrario, sólo entre las no terminadas. null si no hay.</summary>
        public static HistorialAcciones SeleccionarUltimo(int ADTDID, bool ExceptoTareasFinalizadas = true)
        {
            // When @ExceptoFinalizadas is 1, only rows with a null FechaFin pass. When it is 0,
            // the first test is true and every row of the DDT counts. ORDER BY ID DESC makes the
            // highest ID the last action. FechaInicio is cast directly, so it must not be null.
            return BaseDA.Seleccionar("SELECT * FROM HistorialAcciones WHERE AutomatizadorMaria_DDTID = @ID AND (@ExceptoFinalizadas = 0 OR FechaFin IS NULL) " +
                "ORDER BY ID DESC LIMIT 1", L => new HistorialAcciones
                {
                    AccionID = (int)BaseDA.Entero(L["AccionID"]), AutomatizadorMaria_DDTID = (int)BaseDA.Entero(L["AutomatizadorMaria_DDTID"]),
                    FechaInicio = (System.DateTime)L["FechaInicio"], UserId = BaseDA.Texto(L["UserId"]), TipoValidacionID = BaseDA.Entero(L["TipoValidacionID"]),
                    ItemActual = BaseDA.Entero(L["ItemActual"]), Progreso = BaseDA.Texto(L["Progreso"]), DescripcionProgreso = BaseDA.Texto(L["DescripcionProgreso"])
                }, BaseDA.P("@ID", ADTDID), BaseDA.P("@ExceptoFinalizadas", ExceptoTareasFinalizadas)).FirstOrDefault();
        }

        /// <summary>
        /// FechaFin is not written here, so the new row's end date is whatever the column holds by
        /// default until another statement sets it.
        /// </summary>
        public static void Insertar(HistorialAcciones Historial)
        {
            BaseDA.Ejecutar("INSERT INTO HistorialAcciones (AccionID, AutomatizadorMaria_DDTID, FechaInicio, UserId, TipoValidacionID, ItemActual, Progreso, DescripcionProgreso) " +
                "VALUES (@AccionID, @DDTID, @FechaInicio, @UserId, @TipoValidacionID, @ItemActual, @Progreso, @DescripcionProgreso)",
                BaseDA.P("@AccionID", Historial.AccionID), BaseDA.P("@DDTID", Historial.AutomatizadorMaria_DDTID), BaseDA.P("@FechaInicio", Historial.FechaInicio),
                BaseDA.P("@UserId", Historial.UserId), BaseDA.P("@TipoValidacionID", Historial.TipoValidacionID), BaseDA.P("@ItemActual", Historial.ItemActual),
                BaseDA.P("@Progreso", Historial.Progreso), BaseDA.P("@DescripcionProgreso", Historial.DescripcionProgreso));
        }
    }
}
