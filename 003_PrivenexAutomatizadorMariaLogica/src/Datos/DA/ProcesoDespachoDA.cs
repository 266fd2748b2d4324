/*
 * Reads and writes the tables that track automation work on a DDT: ProcesoDespacho rows, the
 * Events exchanged for each process, and a terminal's Simstatus row. ProcesoDA.SeleccionarUltimo
 * builds on ProcesoDespachoDA.Seleccionar, and the event queries join Events to ProcesoDespacho
 * through ProcesoID to reach a DDT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Datos.DA
{
    /// <summary>Procesos del automatizador sobre despachos (tabla ProcesoDespacho).</summary>
    public static class ProcesoDespachoDA
    {
        /// <summary>Procesos (del despacho dado), el último primero.</summary>
        public static List<ProcesoDespacho> Seleccionar(int? DespachoID = null)
        {
            // A null DespachoID makes the first test true, so every process is returned. ID DESC
            // puts the newest first, which ProcesoDA relies on.
            return BaseDA.Seleccionar("SELECT * FROM ProcesoDespacho WHERE (@DespachoID IS NULL OR AutomatizadorMaria_DDTID = @DespachoID) ORDER BY ID DESC",
                L => new ProcesoDespacho { ID = (int)BaseDA.Entero(L["ID"]), Terminal = (int)BaseDA.Entero(L["Terminal"]) }, BaseDA.P("@DespachoID", DespachoID));
        }

        /// <summary>Fecha del último evento de los procesos del despacho; null si no hay.</summary>
        public static DateTime? ObtenerFechaUltimoEvento(int DespachoID)
        {
            // An aggregate with no GROUP BY yields exactly one row even when nothing matches, so
            // [0] is present. In that case MAX is NULL and comes back as null.
            return BaseDA.Seleccionar("SELECT MAX(e.Fecha) AS Fecha FROM Events e JOIN ProcesoDespacho p ON p.ID = e.ProcesoID WHERE p.AutomatizadorMaria_DDTID = @ID",
                L => L["Fecha"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(L["Fecha"]), BaseDA.P("@ID", DespachoID))[0];
        }

        /// <summary>Termina los procesos abiertos del despacho.</summary>
        public static void FinalizarProcesos(int DespachoID)
        {
            // Only open processes get NOW() as their end, so processes that are already finished
            // keep their original FechaFin.
            BaseDA.Ejecutar("UPDATE ProcesoDespacho SET FechaFin = NOW() WHERE AutomatizadorMaria_DDTID = @ID AND FechaFin IS NULL", BaseDA.P("@ID", DespachoID));
        }

        /// <summary>Borra los procesos del despacho con sus eventos.</summary>
        public static void Eliminar(int DespachoID)
        {
            // Events are deleted first, through the join, because once the processes are gone the
            // join could no longer find them.
            BaseDA.Ejecutar("DELETE e FROM Events e JOIN ProcesoDespacho p ON p.ID = e.ProcesoID WHERE p.AutomatizadorMaria_DDTID = @ID; " +
                "DELETE FROM ProcesoDespacho WHERE AutomatizadorMaria_DDTID = @ID", BaseDA.P("@ID", DespachoID));
        }
    }

    /// <summary>
    /// Returns the first item of ProcesoDespachoDA.Seleccionar, which is the one with the highest
    /// ID because of its descending order.
    /// </summary>
    public static class ProcesoDA
    {
        /// <summary>Último proceso del despacho; null si no tiene.</summary>
        public static ProcesoDespacho SeleccionarUltimo(int DespachoID)
        {
            return ProcesoDespachoDA.Seleccionar(DespachoID).FirstOrDefault();
        }
    }

    /// <summary>Eventos entre los terminales del automatizador y esta instalación (tabla Events).</summary>
    public static class EventsDA
    {
        /// <summary>Último evento del proceso; null si no tiene.</summary>
        public static Events SeleccionarUltimoEvento(int ProcesoID)
        {
            // The highest event ID counts as the latest. Fecha is converted without a null check,
            // so the column must hold a value.
            return BaseDA.Seleccionar("SELECT * FROM Events WHERE ProcesoID = @ID ORDER BY ID DESC LIMIT 1", L => new Events
            {
                ID = (int)BaseDA.Entero(L["ID"]), ProcesoID = (int)BaseDA.Entero(L["ProcesoID"]), Source = (int)BaseDA.Entero(L["Source"]),
                Destination = (int)BaseDA.Entero(L["Destination"]), Mensaje = BaseDA.Texto(L["Mensaje"]), Fecha = Convert.ToDateTime(L["Fecha"])
            }, BaseDA.P("@ID", ProcesoID)).FirstOrDefault();
        }

        public static void Insertar(Events Evento)
        {
            // Servido is not set here; MarcarServido later sets it to 1 together with
            // FechaServido.
            BaseDA.Ejecutar("INSERT INTO Events (ProcesoID, Source, Destination, Mensaje, Fecha) VALUES (@ProcesoID, @Source, @Destination, @Mensaje, @Fecha)",
                BaseDA.P("@ProcesoID", Evento.ProcesoID), BaseDA.P("@Source", Evento.Source), BaseDA.P("@Destination", Evento.Destination),
                BaseDA.P("@Mensaje", Evento.Mensaje), BaseDA.P("@Fecha", Evento.Fecha));
        }

        public static void MarcarServido(int EventoID)
        {
            BaseDA.Ejecutar("UPDATE Events SET Servido = 1, FechaServido = NOW() WHERE ID = @ID", BaseDA.P("@ID", EventoID));
        }
    }

    /// <summary>Estado de los terminales del automatizador (tabla Simstatus).</summary>
    public static class SimstatusDA
    {
        public static Simstatus SeleccionarPorTerminal(int Terminal)
        {
            // Only the coordinator fields are mapped, and FirstOrDefault gives null for a terminal
            // that has no row.
            return BaseDA.Seleccionar("SELECT * FROM Simstatus WHERE Terminal = @Terminal", L => new Simstatus
            {
                Coordinador_URL = BaseDA.Texto(L["Coordinador_URL"]), Coordinador_SegundosRestantesSesion = BaseDA.Entero(L["Coordinador_SegundosRestantesSesion"])
            }, BaseDA.P("@Terminal", Terminal)).FirstOrDefault();
        }
    }
}
