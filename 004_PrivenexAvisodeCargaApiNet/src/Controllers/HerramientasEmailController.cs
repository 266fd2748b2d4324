/*
 * Builds HTML email reports from SQL Server query results and sends them over SMTP, with server,
 * credentials, sender and connection string all read from appSettings. A private generator runs a
 * query with optional parameters, loads the first result set into a DataTable and renders it as an
 * encoded HTML table, while GenerarStyle supplies the CSS for the resumen and disclaimer classes
 * that the pages use. The nested Web API controller's POST action and its two static notifiers
 * each combine that style, one generated table and a fixed disclaimer into a page, then send it.
 * The action reports failures as a 500 response; the notifiers log them and return 0. Other
 * helpers wrap given markup, return fixed sample markup or register the API route.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Net;
using System.Web.Mvc;
using Privenex.Util.Log;
using System.Data.SqlClient;
using System.Configuration;






namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// MVC controller that also holds the static HTML helpers and the nested Web API controller
    /// that uses them to send mail.
    /// </summary>
    public class HerramientasEmailController : Controller
    {
        /// <summary>
        /// Renders the default view for this controller; none of the static email helpers depend on
        /// it.
        /// </summary>
        public ActionResult Index() { return View(); }

       

        /// <summary>
        /// Adds a Web API route whose template includes an action segment, so a request names the
        /// method in the URL (for example api/Email/EnviarCorreoAvisos) rather than being chosen by
        /// HTTP verb alone; id may be left out. Routes only apply to requests handled after this
        /// runs.
        /// </summary>
        public static void Registrar(HttpConfiguration config)
        {
            // Define the routes for the controllers
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }


        /// <summary>
        /// Returns bare CSS rule text without a surrounding style tag; the senders place it inside
        /// &lt;style&gt;. The resumen class styles the wrapper the SQL table generator emits and
        /// disclaimer styles each message's footer, so renaming a class here or there breaks the
        /// match.
        /// </summary>
        public static string GenerarStyle()
        {
            var body = new StringBuilder();

body.AppendLine("  body {");
body.AppendLine("    background-color: #f2f2f2;");
body.AppendLine("    font-family: Arial, sans-serif;");
body.AppendLine("    padding: 0;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  h1 {");
body.AppendLine("    background-color: midnightblue;");
body.AppendLine("    color: white;");
body.AppendLine("    padding: 10px;");
body.AppendLine("    text-align: center;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  h2 {");
body.AppendLine("    background-color: navy;");
body.AppendLine("    color: white;");
body.AppendLine("    padding: 5px;");
body.AppendLine("    text-align: center;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  h3 {");
body.AppendLine("    padding: 10px;");
body.AppendLine("    text-align: left;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  .resumen {");
body.AppendLine("    margin: 20px;");
body.AppendLine("    padding: 10px;");
body.AppendLine("    border: 1px solid #ccc;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  table {");
body.AppendLine("    width: 100%;");
body.AppendLine("    border-collapse: collapse;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  th, td {");
body.AppendLine("    padding: 8px;");
body.AppendLine("    text-align: left;");
body.AppendLine("    border-bottom: 1px solid #ddd;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  th {");
body.AppendLine("    color: white;");
body.AppendLine("    background-color: midnightblue;");
body.AppendLine("  }");
body.AppendLine("");
body.AppendLine("  .disclaimer {");
body.AppendLine("    margin: 20px;");
body.AppendLine("    padding: 10px;");
body.AppendLine("    background-color: #f2f2f2;");
body.AppendLine("    text-align: center;");
body.AppendLine("    font-size: 10px;");
body.AppendLine("    font-style: italic;");
body.AppendLine("  }");

string htmlBody = body.ToString();
            return htmlBody;
        }





        /// <summary>
        /// Returns fixed sample markup with hard-coded rows and no database access, reusing the
        /// resumen wrapper class of the SQL-driven table.
        /// </summary>
        public static string GenerarTabladeSql()
        {
            var body = new StringBuilder();

body.AppendLine("<div class=\"resumen\">");
body.AppendLine("<h3>Ejemplo de tabla Bootstrap</h3>");
body.AppendLine("<tr>");
body.AppendLine("<th>Nombre</th>");
body.AppendLine("<th>Email</th>");
body.AppendLine("<th>Teléfono</th>");
body.AppendLine("</tr>");
body.AppendLine("</thead>");
body.AppendLine("<tbody>");
body.AppendLine("<tr>");
body.AppendLine("<td>John Doe</td>");
body.AppendLine("<td>johndoe@example.com</td>");
body.AppendLine("<td>1234567890</td>");
body.AppendLine("</tr>");
body.AppendLine("<tr>");
body.AppendLine("<td>Jane Smith</td>");
body.AppendLine("<td>janesmith@example.com</td>");
body.AppendLine("<td>0987654321</td>");
body.AppendLine("</tr>");
body.AppendLine("</tbody>");
body.AppendLine("</table>");
body.AppendLine("</div>");

            string htmlBody = body.ToString();
            return htmlBody;
        }



        /// <summary>
        /// Wraps caller-supplied markup in a complete HTML document with inline CSS for a centered
        /// container at most 600px wide. The content is appended as-is without encoding, so callers
        /// pass markup that is already built and encoded.
        /// </summary>
        public static string GenerateEmailHTML(string content)
        {
            var body = new StringBuilder();
            body.AppendLine("<!DOCTYPE html>");
body.AppendLine("<html>");
body.AppendLine("<head>");
body.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
body.AppendLine("<title>Email HTML</title>");
body.AppendLine("<style>");
body.AppendLine("/* Estilos CSS personalizados para el email */");
body.AppendLine("body { font-family: Arial, sans-serif; background-color: #f4f4f4; }");
body.AppendLine(".container { max-width: 600px; margin: 0 auto; padding: 20px; background-color: #ffffff; border: 1px solid #cccccc; border-radius: 5px; }");
body.AppendLine("</style>");
body.AppendLine("</head>");
body.AppendLine("<body>");
body.AppendLine("<div class=\"container\">");
body.AppendLine(content);
body.AppendLine("</div>");
body.AppendLine("</body>");
body.AppendLine("</html>");
           
            string htmlBody = body.ToString();
            return htmlBody;

        }

        /// <summary>
        /// Returns a standalone sample page with fixed rows whose table styling comes from the
        /// Bootstrap stylesheet linked in the head; unlike the email senders it uses no CSS from
        /// GenerarStyle.
        /// </summary>
        public static string GenerateBootstrapTableB()
        {
            var body = new StringBuilder();
         
body.AppendLine("<!DOCTYPE html>");
body.AppendLine("<html>");
body.AppendLine("<head>");
body.AppendLine("<title>Tabla Bootstrap</title>");
body.AppendLine("<link rel=\"stylesheet\" href=\"https://maxcdn.bootstrapcdn.com/bootstrap/4.0.0/css/bootstrap.min.css\">");
body.AppendLine("</head>");
body.AppendLine("<body>");
body.AppendLine("<div class=\"container\">");
body.AppendLine("<h2>Ejemplo de tabla Bootstrap</h2>");
body.AppendLine("<table class=\"table table-striped\">");
body.AppendLine("<thead>");
body.AppendLine("<tr>");
body.AppendLine("<th>Nombre</th>");
body.AppendLine("<th>Email</th>");
body.AppendLine("<th>Teléfono</th>");
body.AppendLine("</tr>");
body.AppendLine("</thead>");
body.AppendLine("<tbody>");
body.AppendLine("<tr>");
body.AppendLine("<td>John Doe</td>");
body.AppendLine("<td>johndoe@example.com</td>");
body.AppendLine("<td>1234567890</td>");
body.AppendLine("</tr>");
body.AppendLine("<tr>");
body.AppendLine("<td>Jane Smith</td>");
body.AppendLine("<td>janesmith@example.com</td>");
body.AppendLine("<td>0987654321</td>");
body.AppendLine("</tr>");
body.AppendLine("</tbody>");
body.AppendLine("</table>");
body.AppendLine("</div>");
body.AppendLine("</body>");
body.AppendLine("</html>");

           
            string htmlBody = body.ToString();
            return htmlBody;

        }

        /// <summary>
        /// AppendLine adds the environment newline, so the result is "Algo" followed by a line
        /// break (for example "Algo\r\n" on Windows), not the bare word.
        /// </summary>
        public static string title()
        {
            var body = new StringBuilder();
            body.AppendLine("Algo");
            string htmlBody = body.ToString();
            return htmlBody;

        }





        /// <summary>
        /// Entry point for queries without parameters; it forwards an empty parameter array, so the
        /// private generator adds nothing to the command.
        /// </summary>
        public static string GenerateHTMLTableFromSQL(string connectionString, string query, string Titulo)
        {
            return GenerarTablaHTMLDesdeSql(connectionString, query, Titulo, new SqlParameter[0]);
        }

        /// <summary>
        /// Opens a connection, runs the query and turns the first result set into a div with a
        /// heading and a table: one header cell per column and one row per record. The title, every
        /// column name and every cell value go through HtmlEncode before being appended. Example:
        /// columns Fecha and Estado with three records yield two th cells and three tr rows of two
        /// td each. Failures are written to the console and rethrown, so the callers' catch blocks
        /// decide the outcome.
        /// </summary>
        private static string GenerarTablaHTMLDesdeSql(string connectionString, string query, string Titulo, SqlParameter[] parametros)
        {
            StringBuilder html = new StringBuilder();

            try
            {
                // The using blocks close the connection, command and adapter even when the query
                // throws, before the catch rethrows.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        // Parameter names must match the placeholders in the query text; with an
                        // empty array nothing is added.
                        command.Parameters.AddRange(parametros);

                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            System.Data.DataTable dataTable = new System.Data.DataTable();
                            // Fill loads the first result set into the DataTable. A query
                            // returning no rows still yields a header row and an empty tbody; one
                            // returning no result set yields a header row with no cells.
                            adapter.Fill(dataTable);

                            html.AppendLine("<div class=\"resumen\">");
                            html.AppendLine("<h3>" + WebUtility.HtmlEncode(Titulo) + "</h3>");
                            html.AppendLine("<table>");
                            html.AppendLine("<thead>");
                            html.AppendLine("<tr>");

                            foreach (System.Data.DataColumn column in dataTable.Columns)
                            {
                                html.AppendLine("<th>" + WebUtility.HtmlEncode(column.ColumnName) + "</th>");
                            }

                            html.AppendLine("</tr>");
                            html.AppendLine("</thead>");
                            html.AppendLine("<tbody>");

                            foreach (System.Data.DataRow row in dataTable.Rows)
                            {
                                html.AppendLine("<tr>");

                                foreach (System.Data.DataColumn column in dataTable.Columns)
                                {
                                    // Values are read by column name and converted with ToString,
                                    // so a database NULL (DBNull) renders as an empty cell and
                                    // numbers or dates follow the server's current culture format.
                                    html.AppendLine("<td>" + WebUtility.HtmlEncode(row[column.ColumnName].ToString()) + "</td>");
                                }

                                html.AppendLine("</tr>");
                            }

                            html.AppendLine("</tbody>");
                            html.AppendLine("</table>");
                            html.AppendLine("</div>");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error al generar la tabla HTML: " + ex.Message);
                // A bare throw keeps the original stack trace; the console line is written first,
                // so it appears even when the caller logs only its own text.
                throw;
            }

            // Reached only when no exception occurred, so a partially built table is never
            // returned.
            return html.ToString();
        }



        /// <summary>
        /// Bound from the POST body by [FromBody]; Destinatario may hold one address or a
        /// comma-separated list, since it is passed to the recipient collection's Add.
        /// </summary>
        public class CorreoModel
        {
            public string Destinatario { get; set; }
            public string Asunto { get; set; }
            public string Contenido { get; set; }
        }


        /// <summary>
        /// Web API controller nested in the MVC class; it holds the HTTP action plus two static
        /// senders that other code calls directly and that report success as 1 and failure as 0.
        /// </summary>
        public class EmailController : System.Web.Http.ApiController
        {
            /// <summary>
            /// Only POST is accepted. Every step, including the database query, runs inside the
            /// try, so any configuration, SQL or SMTP failure comes back as a 500 response carrying
            /// the exception instead of propagating.
            /// </summary>
            [System.Web.Http.HttpPostAttribute]
            [CustomAuthenticationFilter]
            public IHttpActionResult EnviarCorreoAvisos([FromBody] CorreoModel correo)
            {
                try
                {
                    // SMTP settings are read from appSettings on each call. Convert.ToInt32 turns
                    // a missing portSMTP into 0, which the Port setter rejects, so that case ends
                    // in the catch. SSL is always on, and the configured user and password replace
                    // the process's default credentials.
                    var smtpClient = new System.Net.Mail.SmtpClient(ConfigurationManager.AppSettings["hostSMTP"])
                    {
                        Port = Convert.ToInt32(ConfigurationManager.AppSettings["portSMTP"]),
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential(ConfigurationManager.AppSettings["usuarioSMTP"], ConfigurationManager.AppSettings["passwordSMTP"]),
                        EnableSsl = true,
                    };

                    var mailMessage = new System.Net.Mail.MailMessage();

                    // A missing or malformed emailFromSMTP makes the MailAddress constructor throw
                    // before any database work.
                    mailMessage.From = new System.Net.Mail.MailAddress(ConfigurationManager.AppSettings["emailFromSMTP"]);
                    // A null or empty Destinatario throws here; a comma-separated string adds each
                    // address.
                    mailMessage.To.Add(correo.Destinatario);
                    mailMessage.Subject = correo.Asunto;
                    mailMessage.IsBodyHtml = true;

                    string connectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
                    // The command text is just the procedure name; SQL Server executes a procedure
                    // named as the first statement of a batch, and no parameters are passed.
                    string query = "[sp_AvisosdeRecientementeRealizados_HTML]";

                    // The page is assembled before sending, so the query runs first; if it throws,
                    // no mail is sent. The style text fills the style block and the generated
                    // table sits between the body tag and the disclaimer footer.
                    string body = @"
            <!DOCTYPE html>
            <html>
            <head>
                <h1>Informe de Avisos de Carga</h1>
                <style>
                    " + (GenerarStyle()) + @"
                </style>
            </head>
            <body>
                " + (GenerateHTMLTableFromSQL(connectionString, query, "Resumen de Avisos realizados")) + @"
        
          <div class=""disclaimer"">
            El contenido del presente mensaje y los documentos que contiene son confidenciales.El presente mensaje es exclusivo para el destinatario. No responda a este mensaje ya que el remitente es una casilla automática.Si usted lo ha recibido por error, por favor infórmelo a Compañía Demo S.A. vía e - mail y elimínelo de su sistema.No debe divulgar el presente mensaje ni su contenido, ni revelárselo a terceros.</ p >
            </ div >
          </ body >
          </ html > ";

                    mailMessage.Body = body;

                    // Both objects are disposed once Send returns or throws; Send blocks until the
                    // server accepts or rejects the message.
                    using (smtpClient) using (mailMessage) smtpClient.Send(mailMessage);

                    // Returns 200 with the confirmation string as the response content.
                    return Ok("Correo enviado con éxito");
                }
                catch (Exception ex)
                {
                    // The 500 response carries the exception object, so the Web API error settings
                    // decide how much of it the caller sees.
                    return InternalServerError(ex);
                }
            }



            /// <summary>
            /// Sends the deposit notification and reports the outcome as an int instead of
            /// throwing: 1 after a successful send, 0 after any exception, which is logged with the
            /// recipient and deposit number. Settings, client setup and page layout follow the same
            /// steps as the POST action; only the procedure, parameters, heading and table title
            /// differ.
            /// </summary>
            public static int EnviarCorreoNotificacionDepositoSCM(string DireccionEmailDestinatario, string Asunto, string NumeroDeposito,long Generadorid)
            {
                try
                {
                    string hostSMTP = ConfigurationManager.AppSettings["hostSMTP"];
                    // A missing portSMTP becomes 0 here and the Port assignment below throws,
                    // which the catch turns into a return of 0.
                    int portSMTP = Convert.ToInt32(ConfigurationManager.AppSettings["portSMTP"]);
                    string usuarioSMTP = ConfigurationManager.AppSettings["usuarioSMTP"];
                    string passwordSMTP = ConfigurationManager.AppSettings["passwordSMTP"];
                    string emailfromSMTP = ConfigurationManager.AppSettings["emailFromSMTP"];


                    var smtpClient = new System.Net.Mail.SmtpClient(hostSMTP)
                    {
                        Port = portSMTP, // Puerto SMTP según tu proveedor de correo
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential(usuarioSMTP, passwordSMTP),
                        EnableSsl = true,
                    };

                    var mailMessage = new System.Net.Mail.MailMessage();

                    mailMessage.From = new System.Net.Mail.MailAddress(emailfromSMTP);
                    mailMessage.To.Add(DireccionEmailDestinatario);
                    mailMessage.Subject = Asunto;
                    mailMessage.IsBodyHtml = true;

                    string connectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
                    // The EXEC placeholders are bound by name to the parameters below, so the
                    // values travel separately from the SQL text; their order in the EXEC text
                    // sets the procedure argument positions.
                    string query = "EXEC [sp_NotificacionDepositoSCM_HTML] @NumeroDeposito, @Generadorid";
                    // Both parameters are strings: the deposit number with null mapped to empty,
                    // and Generadorid converted with ToString, so 42 is sent as the text "42".
                    SqlParameter[] parametros = new SqlParameter[]
                    {
                        new SqlParameter("@NumeroDeposito", NumeroDeposito ?? string.Empty),
                        new SqlParameter("@Generadorid", Generadorid.ToString())
                    };

                    string body = @"
            <!DOCTYPE html>
            <html>
            <head>
                <h1>Consulta de Subcuenta Maria</h1>
                <style>
                    " + (GenerarStyle()) + @"
                </style>
            </head>
            <body>
                " + (GenerarTablaHTMLDesdeSql(connectionString, query, "Datos del Depósito", parametros)) + @"
        
          <div class=""disclaimer"">
            El contenido del presente mensaje y los documentos que contiene son confidenciales.El presente mensaje es exclusivo para el destinatario. No responda a este mensaje ya que el remitente es una casilla automática.Si usted lo ha recibido por error, por favor infórmelo a Compañía Demo S.A. vía e - mail y elimínelo de su sistema.No debe divulgar el presente mensaje ni su contenido, ni revelárselo a terceros.</ p >
            </ div >
          </ body >
          </ html > ";

                    // The info log records the recipient, the deposit number and the entire HTML
                    // body before sending, so each send writes the full table content to the log.
                    MyLog.getLog().Info("Email de Notificacion SCM : " + DireccionEmailDestinatario + " NumeroDeposito:" + NumeroDeposito + "/" + body + "");
                    mailMessage.Body = body;

                    // Reached only if the query and page build succeeded; a send failure skips the
                    // success log and falls into the catch.
                    using (smtpClient) using (mailMessage) smtpClient.Send(mailMessage);
                    MyLog.getLog().Info("Envio OK: " + DireccionEmailDestinatario + " NumeroDeposito:" + NumeroDeposito + "");
                    return 1;
                   

                }
                catch (Exception ex)
                {
                    MyLog.getLog().Error("Error Enviando Email de Notificacion Deposito SCM: " + DireccionEmailDestinatario + " NumeroDeposito:" + NumeroDeposito + " / "+ex.Message);
                    // Only ex.Message is logged, not the stack trace or inner exceptions; the 0 is
                    // the only failure signal the caller receives.
                    return 0;
                }
            }



            /// <summary>
            /// Same flow as the deposit notifier, for a transport document: three string
            /// parameters, each null mapped to empty, feed the closing-notification procedure, and
            /// the result is 1 on success or 0 after a logged failure. The manifest number is the
            /// only identifier in its log lines.
            /// </summary>
            public static int EnviarCorreoNotificacion(string DireccionEmailDestinatario, string Asunto, string DocumentoTransporte, string Aduana, string Manifiesto)
            {
                try
                {
                    string hostSMTP = ConfigurationManager.AppSettings["hostSMTP"];
                    int portSMTP = Convert.ToInt32(ConfigurationManager.AppSettings["portSMTP"]);
                    string usuarioSMTP = ConfigurationManager.AppSettings["usuarioSMTP"];
                    string passwordSMTP = ConfigurationManager.AppSettings["passwordSMTP"];
                    string emailfromSMTP = ConfigurationManager.AppSettings["emailFromSMTP"];


                    var smtpClient = new System.Net.Mail.SmtpClient(hostSMTP)
                    {
                        Port = portSMTP, // Puerto SMTP según tu proveedor de correo
                        UseDefaultCredentials = false,
                        Credentials = new System.Net.NetworkCredential(usuarioSMTP, passwordSMTP),
                        EnableSsl = true,
                    };

                    var mailMessage = new System.Net.Mail.MailMessage();

                    mailMessage.From = new System.Net.Mail.MailAddress(emailfromSMTP);
                    mailMessage.To.Add(DireccionEmailDestinatario);
                    mailMessage.Subject = Asunto;
                    mailMessage.IsBodyHtml = true;

                    string connectionString = ConfigurationManager.AppSettings["CadenaConeccion"];
                    // The three placeholders must keep the names of the parameters built next;
                    // their order here decides which procedure argument each value fills.
                    string query = "EXEC [sp_NotificacionCierreIngresoDeposito_HTML] @DocumentoTransporte, @Aduana, @Manifiesto";
                    SqlParameter[] parametros = new SqlParameter[]
                    {
                        new SqlParameter("@DocumentoTransporte", DocumentoTransporte ?? string.Empty),
                        new SqlParameter("@Aduana", Aduana ?? string.Empty),
                        new SqlParameter("@Manifiesto", Manifiesto ?? string.Empty)
                    };

                    // Same layout as the other senders with its own heading and table title; the
                    // generator encodes the table title, while the heading is fixed in the
                    // literal.
                    string body = @"
            <!DOCTYPE html>
            <html>
            <head>
                <h1>Documentos de Transporte</h1>
                <style>
                    " + (GenerarStyle()) + @"
                </style>
            </head>
            <body>
                " + (GenerarTablaHTMLDesdeSql(connectionString, query, "Notificaciones de Cierre de Ingreso a Deposito ( S )", parametros)) + @"
        
          <div class=""disclaimer"">
            El contenido del presente mensaje y los documentos que contiene son confidenciales.El presente mensaje es exclusivo para el destinatario. No responda a este mensaje ya que el remitente es una casilla automática.Si usted lo ha recibido por error, por favor infórmelo a Compañía Demo S.A. vía e - mail y elimínelo de su sistema.No debe divulgar el presente mensaje ni su contenido, ni revelárselo a terceros.</ p >
            </ div >
          </ body >
          </ html > ";

                    MyLog.getLog().Info("Email de Notificacion: " + DireccionEmailDestinatario + " Manifiesto:" + Manifiesto + "/"+body+ "");
                    mailMessage.Body = body;

                    using (smtpClient) using (mailMessage) smtpClient.Send(mailMessage);
                    MyLog.getLog().Info("Envio OK: " + DireccionEmailDestinatario + " Manifiesto:" + Manifiesto + "");
                    return 1;
                }
                catch (Exception ex)
                {
                    MyLog.getLog().Error("Error Enviando Email de Notificacion: " + DireccionEmailDestinatario + " Manifiesto:" + Manifiesto + " / " + ex.Message);
                    return 0;
                }
            }
        }


    }
}
