/*
 * Exposes one authenticated POST endpoint that reports where log4net is writing its log.
 * GetLogName delegates to GetLogFilename and returns its result as the response body.
 */
using Privenex.MyMaria.KitSock;
using Privenex.Util.Log;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Hosting;
using System.Web.Http;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class LogController : ApiController
    {
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage GetLogName()
        {
            string logFilename = GetLogFilename();

            return Request.CreateResponse(logFilename);
        }


        /// <summary>
        /// Obtiene el archivo de log Log4Net
        /// </summary>
        private string GetLogFilename()
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            // Only appenders attached directly to the root logger are checked. The first
            // FileAppender wins, including subclasses such as RollingFileAppender. With none, the
            // endpoint returns an empty string.
            var fileAppender = hierarchy.Root.Appenders.OfType<FileAppender>().FirstOrDefault();
            string fileName = fileAppender != null ? fileAppender.File : string.Empty;

            return fileName;
        }

    }
}
