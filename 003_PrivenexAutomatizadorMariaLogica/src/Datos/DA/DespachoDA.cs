/*
 * Reads, updates and deletes DDT cover rows through BaseDA. Seleccionar builds its SQL from
 * whichever filters are given and passes each row to Cargar, which also builds the joined window
 * profile. Modificar writes every column in Columnas, pairing each one by index with a matching
 * values array. Eliminar removes the rows that point at a DDT before the DDT itself.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA
{
    /// <summary>Carátulas de despacho (tabla AutomatizadorMaria_DDT).</summary>
    public static class DespachoDA
    {
        /// <summary>
        /// This order must match the Valores array in Modificar index by index, because parameter i
        /// takes value i, so a new column needs its value at the same position. ID is left out, so
        /// the key is never rewritten.
        /// </summary>
        static readonly string[] Columnas = { "IEXT", "IDDT", "ISTA", "CDDTAGR", "CDDTBUR", "CDDTBURDST", "CDDTCRPZN1", "CDDTDEVASS",
            "CDDTDEVFLE", "CDDTDEVFOB", "CDDTFACPAG", "CDDTINCOTE", "CDDTIVA", "CDDTPAIDST", "CDDTPFXTIT", "CDDTPRD", "LDDTNOMFOD",
            "LDDTNOMIOE", "NDDTIMMIOE", "MDDTASS", "MDDTFLE", "MDDTFOB", "EstadoValidacionID", "EstadoOficializacionID", "ErrorValidacion",
            "ErrorOficializacion", "ErrorValidacionAceptado", "ErrorOficializacionAceptado", "ValidacionCorrectaAceptada", "TipoValidacionID",
            "PerfilVentanasMariaID", "DatosValidos" };

        /// <summary>
        /// Filtra por cada argumento dado (ID, CUITs de despachante, número IDDT). BooleanoSinBloqueoLectura lee sin esperar bloqueos
        /// (READ UNCOMMITTED); salvo NoSetCamposExtendidos, carga también el perfil de ventanas. BooleanoNOVento no cambia
        /// la consulta: ningún llamador muestra qué excluiría.
        /// </summary>
        public static List<AutomatizadorMaria_DDT> Seleccionar(int? DespachoID = null, bool BooleanoNOVento = false, bool BooleanoSinBloqueoLectura = false,
            bool NoSetCamposExtendidos = false, List<string> Despachantes = null, string IDDT = null)
        {
            var Parametros = new List<SqlParameter>();
            // WHERE 1 = 1 lets each filter below be appended as " AND ..." without tracking which
            // one comes first. The LEFT JOIN keeps DDTs that have no profile, and the aliases
            // PerfilNombre and PerfilUserId are the names Cargar reads.
            string Sql = "SELECT d.*, p.Nombre AS PerfilNombre, p.UserId AS PerfilUserId FROM AutomatizadorMaria_DDT d " +
                "LEFT JOIN PerfilVentanasMaria p ON p.ID = d.PerfilVentanasMariaID WHERE 1 = 1";
            if (DespachoID != null)
            {
                Sql += " AND d.ID = @ID";
                Parametros.Add(BaseDA.P("@ID", DespachoID));
            }
            // Each entry is trimmed before it is matched against CDDTAGR, so " A1 " and "A1"
            // select the same rows.
            if (Despachantes != null)
                Sql += " AND d.CDDTAGR IN " + BaseDA.Lista(Despachantes.Select(D => D.Trim()).ToList(), "@Despachante", Parametros);
            if (IDDT != null)
            {
                Sql += " AND d.IDDT = @IDDT";
                Parametros.Add(BaseDA.P("@IDDT", IDDT));
            }
            // The isolation setting is prefixed as its own statement in the same batch, so it
            // applies to the SELECT that follows it.
            if (BooleanoSinBloqueoLectura)
                Sql = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED; " + Sql;
            return BaseDA.Seleccionar(Sql + " ORDER BY d.ID", L => Cargar(L, NoSetCamposExtendidos), Parametros.ToArray());
        }

        /// <summary>
        /// Maps one row of the Seleccionar query and depends on that query's column aliases, so it
        /// can't be reused with another SELECT.
        /// </summary>
        static AutomatizadorMaria_DDT Cargar(SqlDataReader L, bool NoSetCamposExtendidos)
        {
            // The (int) and (bool) casts need ID and the three Aceptado/Aceptada columns to hold
            // values, because a null there makes the cast fail. The other integers and
            // DatosValidos stay nullable.
            var DDT = new AutomatizadorMaria_DDT
            {
                ID = (int)BaseDA.Entero(L["ID"]), IEXT = BaseDA.Texto(L["IEXT"]), IDDT = BaseDA.Texto(L["IDDT"]), ISTA = BaseDA.Texto(L["ISTA"]),
                CDDTAGR = BaseDA.Texto(L["CDDTAGR"]), CDDTBUR = BaseDA.Texto(L["CDDTBUR"]), CDDTBURDST = BaseDA.Texto(L["CDDTBURDST"]),
                CDDTCRPZN1 = BaseDA.Texto(L["CDDTCRPZN1"]), CDDTDEVASS = BaseDA.Texto(L["CDDTDEVASS"]), CDDTDEVFLE = BaseDA.Texto(L["CDDTDEVFLE"]),
                CDDTDEVFOB = BaseDA.Texto(L["CDDTDEVFOB"]), CDDTFACPAG = BaseDA.Texto(L["CDDTFACPAG"]), CDDTINCOTE = BaseDA.Texto(L["CDDTINCOTE"]),
                CDDTIVA = BaseDA.Texto(L["CDDTIVA"]), CDDTPAIDST = BaseDA.Texto(L["CDDTPAIDST"]), CDDTPFXTIT = BaseDA.Texto(L["CDDTPFXTIT"]),
                CDDTPRD = BaseDA.Texto(L["CDDTPRD"]), LDDTNOMFOD = BaseDA.Texto(L["LDDTNOMFOD"]), LDDTNOMIOE = BaseDA.Texto(L["LDDTNOMIOE"]),
                NDDTIMMIOE = BaseDA.Texto(L["NDDTIMMIOE"]), MDDTASS = BaseDA.Doble(L["MDDTASS"]), MDDTFLE = BaseDA.Doble(L["MDDTFLE"]),
                MDDTFOB = BaseDA.Doble(L["MDDTFOB"]), EstadoValidacionID = BaseDA.Entero(L["EstadoValidacionID"]),
                EstadoOficializacionID = BaseDA.Entero(L["EstadoOficializacionID"]), ErrorValidacion = BaseDA.Texto(L["ErrorValidacion"]),
                ErrorOficializacion = BaseDA.Texto(L["ErrorOficializacion"]), ErrorValidacionAceptado = (bool)BaseDA.Booleano(L["ErrorValidacionAceptado"]),
                ErrorOficializacionAceptado = (bool)BaseDA.Booleano(L["ErrorOficializacionAceptado"]),
                ValidacionCorrectaAceptada = (bool)BaseDA.Booleano(L["ValidacionCorrectaAceptada"]), TipoValidacionID = BaseDA.Entero(L["TipoValidacionID"]),
                PerfilVentanasMariaID = BaseDA.Entero(L["PerfilVentanasMariaID"]), DatosValidos = BaseDA.Booleano(L["DatosValidos"])
            };
            // The profile is built only when extended fields are wanted and the row has a profile
            // ID. Otherwise PerfilVentanasMaria stays null, and Modificar falls back to
            // PerfilVentanasMariaID.
            if (!NoSetCamposExtendidos && DDT.PerfilVentanasMariaID != null)
                DDT.PerfilVentanasMaria = new PerfilVentanasMaria { ID = (int)DDT.PerfilVentanasMariaID, Nombre = BaseDA.Texto(L["PerfilNombre"]), UserId = BaseDA.Texto(L["PerfilUserId"]) };
            return DDT;
        }

        /// <summary>Guarda la carátula; con el perfil cargado guarda el ID de ese perfil.</summary>
        public static void Modificar(AutomatizadorMaria_DDT DDT)
        {
            // A loaded profile's ID wins over PerfilVentanasMariaID: with PerfilVentanasMariaID 3
            // and a profile whose ID is 5, the row is saved with 5.
            var Valores = new object[] { DDT.IEXT, DDT.IDDT, DDT.ISTA, DDT.CDDTAGR, DDT.CDDTBUR, DDT.CDDTBURDST, DDT.CDDTCRPZN1, DDT.CDDTDEVASS,
                DDT.CDDTDEVFLE, DDT.CDDTDEVFOB, DDT.CDDTFACPAG, DDT.CDDTINCOTE, DDT.CDDTIVA, DDT.CDDTPAIDST, DDT.CDDTPFXTIT, DDT.CDDTPRD, DDT.LDDTNOMFOD,
                DDT.LDDTNOMIOE, DDT.NDDTIMMIOE, DDT.MDDTASS, DDT.MDDTFLE, DDT.MDDTFOB, DDT.EstadoValidacionID, DDT.EstadoOficializacionID, DDT.ErrorValidacion,
                DDT.ErrorOficializacion, DDT.ErrorValidacionAceptado, DDT.ErrorOficializacionAceptado, DDT.ValidacionCorrectaAceptada, DDT.TipoValidacionID,
                DDT.PerfilVentanasMaria != null ? DDT.PerfilVentanasMaria.ID : DDT.PerfilVentanasMariaID, DDT.DatosValidos };
            // Pairs Columnas[i] with Valores[i] to produce @IEXT, @IDDT and the rest.
            var Parametros = Columnas.Select((C, i) => BaseDA.P("@" + C, Valores[i])).ToList();
            Parametros.Add(BaseDA.P("@ID", DDT.ID));
            // The SET list is rebuilt from the same Columnas array, so its placeholders match the
            // parameter names above.
            BaseDA.Ejecutar("UPDATE AutomatizadorMaria_DDT SET " + string.Join(", ", Columnas.Select(C => C + " = @" + C)) + " WHERE ID = @ID", Parametros.ToArray());
        }

        /// <summary>Borra la carátula con su historial, ventanas, cuentas de terceros y documentos a presentar (el resto lo borran sus DA).</summary>
        public static void Eliminar(int ID)
        {
            // Rows that reference the DDT through AutomatizadorMaria_DDTID are deleted before the
            // DDT row itself, all in one batch that shares the single @ID parameter.
            BaseDA.Ejecutar("DELETE FROM HistorialAcciones WHERE AutomatizadorMaria_DDTID = @ID; DELETE FROM VentanaMaria WHERE AutomatizadorMaria_DDTID = @ID; " +
                "DELETE FROM AutomatizadorMaria_TRC WHERE AutomatizadorMaria_DDTID = @ID; " +
                "DELETE FROM Despacho_Documentos WHERE AutomatizadorMaria_DDTID = @ID; DELETE FROM AutomatizadorMaria_DDT WHERE ID = @ID", BaseDA.P("@ID", ID));
        }
    }
}
