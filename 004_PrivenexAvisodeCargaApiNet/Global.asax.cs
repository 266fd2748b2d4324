/*
 * Starts the web application by registering attribute-routed Web API endpoints and letting
 * HerramientasEmailController add its own registration to that configuration. It then maps the
 * default MVC route with Home/Index fallbacks.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Privenex.AvisodeCargaApiNet.Controllers;

namespace Privenex.AvisodeCargaApiNet
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.MapHttpAttributeRoutes();
                HerramientasEmailController.Registrar(config);
            });
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
