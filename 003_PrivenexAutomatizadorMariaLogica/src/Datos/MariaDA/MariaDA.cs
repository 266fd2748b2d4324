using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;

namespace Privenex.AutomatizadorMaria.Datos.MariaDA
{
    /// <summary>Notificaciones de MARIA (tabla NotificacionMaria).</summary>
    public static class NotificacionMariaDA
    {
        static List<NotificacionMaria> Seleccionar(string Columna, List<string> Cuits)
        {
            var Parametros = new List<SqlParameter>();
            return BaseDA.Seleccionar("SELECT * FROM NotificacionMaria WHERE " + Columna + " IN " + BaseDA.Lista(Cuits, "@Cuit", Parametros) +
                " ORDER BY Fecha DESC, ID DESC", L => new NotificacionMaria
                {
                    Fecha = (System.DateTime)L["Fecha"], Asunto = BaseDA.Texto(L["Asunto"]), Mensaje = BaseDA.Texto(L["Mensaje"])
                }, Parametros.ToArray());
        }

        /// <summary>Notificaciones de esos despachantes, la última primero.</summary>
        public static List<NotificacionMaria> SeleccionarPorDespachante(List<string> Cuits) { return Seleccionar("CuitDespachante", Cuits); }

        /// <summary>Notificaciones de esos importadores/exportadores, la última primero.</summary>
        public static List<NotificacionMaria> SeleccionarPorImpoExpo(List<string> Cuits) { return Seleccionar("CuitImpoExpo", Cuits); }
    }

    /// <summary>Ventanas de MARIA presentadas al usuario (tabla VentanaMaria).</summary>
    public static class VentanaMariaDA
    {
        /// <summary>Guarda la ventana (su tipo, contenido en JSON y hash) y devuelve su ID.</summary>
        public static int Insertar(VentanaMariaEvents Ventana, string Hash)
        {
            return BaseDA.Insertar("INSERT INTO VentanaMaria (AutomatizadorMaria_DDTID, Hash, Tipo, Contenido, Fecha) VALUES (@DDTID, @Hash, @Tipo, @Contenido, NOW())",
                BaseDA.P("@DDTID", Ventana.DespachoID), BaseDA.P("@Hash", Hash), BaseDA.P("@Tipo", Ventana.GetType().Name),
                BaseDA.P("@Contenido", JsonConvert.SerializeObject(Ventana)));
        }
    }

    /// <summary>Perfiles de respuestas a ventanas de MARIA (tabla PerfilVentanasMaria).</summary>
    public static class PerfilVentanasMariaDA
    {
        /// <summary>Perfiles (del usuario dado).</summary>
        public static List<PerfilVentanasMaria> Seleccionar(string UserId = null)
        {
            return BaseDA.Seleccionar("SELECT * FROM PerfilVentanasMaria WHERE (@UserId IS NULL OR UserId = @UserId) ORDER BY Nombre", L => new PerfilVentanasMaria
            {
                ID = (int)BaseDA.Entero(L["ID"]), Nombre = BaseDA.Texto(L["Nombre"]), UserId = BaseDA.Texto(L["UserId"])
            }, BaseDA.P("@UserId", UserId));
        }
    }
}
