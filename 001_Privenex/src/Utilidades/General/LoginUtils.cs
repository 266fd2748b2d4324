/*
 * Authenticates a user and loads their profile from the database named by the CadenaConeccion
 * setting. Login runs one query that matches only an active user with that name, a stored hash
 * equal to the SHA-1 hex of the password, and a UsuarioProyectos row for the project. On a match
 * it calls ObtenerUsuarioLogin, which opens a second connection and reads the user, their
 * despachantes and their clients in three queries.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Privenex.Utilidades.General.Entidades.Login;

namespace Privenex.Utilidades.General
{
    public static class LoginUtils
    {
        /// <summary>
        /// Usuario con sus despachantes y clientes cuando la contraseña es correcta y el usuario está
        /// autorizado para el proyecto; si no, null.
        /// </summary>
        public static UtilidadesUsuario Login(string UserName, string Password, string NombreProyecto, string Ip, string Equipo,
            string Navegador, string Version, string Token)
        {
            // A null name or password returns null before any database work; hashing a null
            // password would throw.
            if (UserName == null || Password == null)
                return null;
            using (SqlConnection Conexion = new SqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]))
            {
                Conexion.Open();
                SqlCommand Comando = new SqlCommand("SELECT u.UserId FROM Usuarios u JOIN UsuarioProyectos p ON p.UserId = u.UserId " +
                    "WHERE u.UserName = @UserName AND u.PasswordHash = @PasswordHash AND p.Proyecto = @Proyecto AND u.Activo = 1", Conexion);
                Comando.Parameters.Add("@UserName", SqlDbType.VarChar).Value = UserName;
                // The stored hash must be the lowercase hex SHA-1 of the password's UTF-8 bytes,
                // 40 characters, for the equality to hold.
                Comando.Parameters.Add("@PasswordHash", SqlDbType.VarChar).Value = SeguridadUtils.ObtenerHashString(Password, MetodoHashEnum.SHA1);
                Comando.Parameters.Add("@Proyecto", SqlDbType.VarChar).Value = NombreProyecto;
                // A wrong password, an inactive user and a missing project link all give the same
                // null.
                if (Comando.ExecuteScalar() == null)
                    return null;
            }
            return ObtenerUsuarioLogin(UserName);
        }

        /// <summary>Usuario ya autenticado (por su token), con sus despachantes y clientes; null si no existe.</summary>
        public static UtilidadesUsuario ObtenerUsuarioLogin(string UserName)
        {
            UtilidadesUsuario Usuario = null;
            using (SqlConnection Conexion = new SqlConnection(ConfigurationManager.AppSettings["CadenaConeccion"]))
            {
                Conexion.Open();
                SqlCommand Comando = new SqlCommand("SELECT UserId, UserName FROM Usuarios WHERE UserName = @UserName AND Activo = 1", Conexion);
                Comando.Parameters.Add("@UserName", SqlDbType.VarChar).Value = UserName;
                using (SqlDataReader Lector = Comando.ExecuteReader())
                {
                    // Only the first active row with that name is read. Its using closes the
                    // reader before the next command, because a connection without MARS allows
                    // only one open reader.
                    if (!Lector.Read())
                        return null;
                    Usuario = new UtilidadesUsuario { UserId = Lector["UserId"].ToString(), UserName = Lector["UserName"].ToString() };
                }
                Comando = new SqlCommand("SELECT CUIT, Nombre FROM UsuarioDespachantes WHERE UserId = @UserId ORDER BY CUIT", Conexion);
                Comando.Parameters.Add("@UserId", SqlDbType.VarChar).Value = Usuario.UserId;
                using (SqlDataReader Lector = Comando.ExecuteReader())
                    while (Lector.Read())
                        Usuario.Despachantes.Add(new UsuarioDespachante { CUIT = Lector["CUIT"].ToString(), Nombre = Lector["Nombre"].ToString() });
                Comando = new SqlCommand("SELECT NroCliente, Nombre FROM UsuarioClientes WHERE UserId = @UserId ORDER BY NroCliente", Conexion);
                Comando.Parameters.Add("@UserId", SqlDbType.VarChar).Value = Usuario.UserId;
                // NroCliente is parsed from its text, so a NULL (empty text) or a non-integer
                // value throws FormatException and the whole load fails.
                using (SqlDataReader Lector = Comando.ExecuteReader())
                    while (Lector.Read())
                        Usuario.Clientes.Add(new UsuarioCliente { NroCliente = int.Parse(Lector["NroCliente"].ToString()), Nombre = Lector["Nombre"].ToString() });
            }
            return Usuario;
        }
    }
}
