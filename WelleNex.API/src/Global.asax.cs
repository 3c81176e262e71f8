/*
 * Starts the Web API application: it registers MVC areas, two routes, JSON-only output and the
 * global exception filter, and ends CORS preflight requests before routing.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Mvc;
using System.Web.UI;

namespace WelleNex.API
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            Register(GlobalConfiguration.Configuration);
            // Added to the global filter list, so it applies to every Web API action.
            GlobalConfiguration.Configuration.Filters.Add(new APIExceptionFilterAttribute());
        }
        protected void Application_BeginRequest()
        {
            // A preflight request (OPTIONS with an Origin header) gets an empty reply at once;
            // Response.End stops the pipeline, so no controller runs.
            if (Request.Headers.AllKeys.Contains("Origin") && Request.HttpMethod == "OPTIONS")
            {
                Response.End();
            }
        }

        protected void Register(HttpConfiguration configuration)
        {
            //忽略xml格式
            GlobalConfiguration.Configuration.Formatters.XmlFormatter.SupportedMediaTypes.Clear();

            // Routes are tried in order: /orders/list matches here, while /orders/5/detail has
            // three segments and falls to Default2.
            configuration.Routes.MapHttpRoute(
               name: "Default",
               routeTemplate: "{controller}/{action}");

            configuration.Routes.MapHttpRoute(
               name: "Default2",
               routeTemplate: "{controller}/{id}/{action}",
               defaults: new { id = RouteParameter.Optional }
             );
        }
    }
}
