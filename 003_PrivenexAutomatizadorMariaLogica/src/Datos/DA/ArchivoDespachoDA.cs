/*
 * Stores uploaded despacho files and the automation processes attached to them. Files are inserted
 * and listed per user. They are deleted either one by ID or as all those whose
 * AutomatizadorMaria_DDTID points at a despacho, and each delete removes the files'
 * ProcesoArchivoDespacho rows before the files. Processes are listed for one file, filtered by a
 * set of state IDs, and deleted one at a time. Every call goes through BaseDA on its own
 * connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA
{
    /// <summary>Archivos de despacho subidos (tabla ArchivoDespacho).</summary>
    public static class ArchivoDespachoDA
    {
        /// <summary>Guarda el archivo y devuelve su ID.</summary>
        public static int Insertar(ArchivoDespacho Archivo)
        {
            // Progreso, DescripcionProgreso, Error and AutomatizadorMaria_DDTID are not inserted,
            // so new rows get the table's own values for them. Null model fields are stored as
            // NULL.
            return BaseDA.Insertar("INSERT INTO ArchivoDespacho (Nombre, IEXT, Subregimen, CuitDespachante, CuitImpoExpo, Aduana, Hash, UserId, FechaCreado) " +
                "VALUES (@Nombre, @IEXT, @Subregimen, @CuitDespachante, @CuitImpoExpo, @Aduana, @Hash, @UserId, @FechaCreado)",
                BaseDA.P("@Nombre", Archivo.Nombre), BaseDA.P("@IEXT", Archivo.IEXT), BaseDA.P("@Subregimen", Archivo.Subregimen),
                BaseDA.P("@CuitDespachante", Archivo.CuitDespachante), BaseDA.P("@CuitImpoExpo", Archivo.CuitImpoExpo), BaseDA.P("@Aduana", Archivo.Aduana),
                BaseDA.P("@Hash", Archivo.Hash), BaseDA.P("@UserId", Archivo.UserId), BaseDA.P("@FechaCreado", Archivo.FechaCreado));
        }

        /// <summary>Archivos subidos por el usuario, el último primero.</summary>
        public static List<ArchivoDespacho> Seleccionar(string UserId)
        {
            // A NULL ID or FechaCreado throws on its cast, while Progreso stays nullable.
            return BaseDA.Seleccionar("SELECT * FROM ArchivoDespacho WHERE UserId = @UserId ORDER BY ID DESC", L => new ArchivoDespacho
            {
                ID = (int)BaseDA.Entero(L["ID"]), Nombre = BaseDA.Texto(L["Nombre"]), IEXT = BaseDA.Texto(L["IEXT"]), Subregimen = BaseDA.Texto(L["Subregimen"]),
                CuitDespachante = BaseDA.Texto(L["CuitDespachante"]), CuitImpoExpo = BaseDA.Texto(L["CuitImpoExpo"]), Aduana = BaseDA.Texto(L["Aduana"]),
                Hash = BaseDA.Texto(L["Hash"]), UserId = BaseDA.Texto(L["UserId"]), FechaCreado = (System.DateTime)L["FechaCreado"],
                Progreso = BaseDA.Entero(L["Progreso"]), DescripcionProgreso = BaseDA.Texto(L["DescripcionProgreso"]), Error = BaseDA.Texto(L["Error"])
            }, BaseDA.P("@UserId", UserId));
        }

        /// <summary>Borra el archivo y los procesos que le queden.</summary>
        public static void Eliminar(int ArchivoID)
        {
            // Processes are deleted first so that none is left pointing at a removed file. Both
            // statements share @ID, and they are not wrapped in a transaction here.
            BaseDA.Ejecutar("DELETE FROM ProcesoArchivoDespacho WHERE ArchivoDespachoID = @ID; DELETE FROM ArchivoDespacho WHERE ID = @ID", BaseDA.P("@ID", ArchivoID));
        }

        /// <summary>Borra los archivos de los que salió el despacho, con sus procesos.</summary>
        public static void EliminarPorDespacho(int DespachoID)
        {
            // The joined delete must run before the files are deleted, because afterwards the join
            // would find no process rows.
            BaseDA.Ejecutar("DELETE p FROM ProcesoArchivoDespacho p JOIN ArchivoDespacho a ON a.ID = p.ArchivoDespachoID WHERE a.AutomatizadorMaria_DDTID = @ID; " +
                "DELETE FROM ArchivoDespacho WHERE AutomatizadorMaria_DDTID = @ID", BaseDA.P("@ID", DespachoID));
        }
    }

    /// <summary>Procesos del automatizador sobre archivos de despacho (tabla ProcesoArchivoDespacho).</summary>
    public static class ProcesoArchivoDespachoDA
    {
        /// <summary>Procesos del archivo que están en alguno de los estados dados.</summary>
        public static List<ProcesoArchivoDespacho> Seleccionar(List<int> Estados, int ArchivoID)
        {
            var Parametros = new List<SqlParameter> { BaseDA.P("@ArchivoID", ArchivoID) };
            // Lista appends the state parameters to the list that already holds @ArchivoID.
            // Estados [1, 2] gives "IN (@Estado0, @Estado1)", an empty list gives no rows, and a
            // null list throws.
            string Sql = "SELECT * FROM ProcesoArchivoDespacho WHERE ArchivoDespachoID = @ArchivoID AND EstadoProcesoArchivoDespachoID IN " +
                BaseDA.Lista(Estados, "@Estado", Parametros);
            // Only ID, Terminal and the state are loaded, and a NULL in any of them throws on the
            // cast.
            return BaseDA.Seleccionar(Sql, L => new ProcesoArchivoDespacho
            {
                ID = (int)BaseDA.Entero(L["ID"]), Terminal = (int)BaseDA.Entero(L["Terminal"]),
                EstadoProcesoArchivoDespachoID = (int)BaseDA.Entero(L["EstadoProcesoArchivoDespachoID"])
            }, Parametros.ToArray());
        }

        public static void Eliminar(ProcesoArchivoDespacho Proceso)
        {
            BaseDA.Ejecutar("DELETE FROM ProcesoArchivoDespacho WHERE ID = @ID", BaseDA.P("@ID", Proceso.ID));
        }
    }
}
