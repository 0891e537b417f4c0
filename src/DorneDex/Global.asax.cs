using System.Web.Http;

namespace DorneDex
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // Routes, filters and handlers for the Web API are all registered by
            // WebApiConfig.Register at startup.
            GlobalConfiguration.Configure(App_Start.WebApiConfig.Register);
        }
    }
}
