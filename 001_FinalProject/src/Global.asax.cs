/*
 * At application start, registers global MVC filters, then Web API configuration, then MVC routes,
 * in that order; at application end, calls NinjectWebCommon.Stop.
 */
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Final_Project.App_Start;

namespace Final_Project
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        protected void Application_End()
        {
            NinjectWebCommon.Stop();
        }
    }
}
