/*
 * Profile of a logged-in user as LoginUtils.ObtenerUsuarioLogin fills it: id and name, plus the
 * despachantes (CUIT, name) and clients (number, name) linked to the user. Both lists start empty,
 * so they are not null unless reassigned.
 */
using System.Collections.Generic;

namespace Privenex.Utilidades.General.Entidades.Login
{
    public class UtilidadesUsuario
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public List<UsuarioDespachante> Despachantes { get; set; } = new List<UsuarioDespachante>();
        public List<UsuarioCliente> Clientes { get; set; } = new List<UsuarioCliente>();
    }

    public class UsuarioDespachante
    {
        public string CUIT { get; set; }
        public string Nombre { get; set; }
    }

    public class UsuarioCliente
    {
        public int NroCliente { get; set; }
        public string Nombre { get; set; }
    }
}
