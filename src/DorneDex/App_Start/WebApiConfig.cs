using System.IO;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.ExceptionHandling;
using DorneDex.Filters;

namespace DorneDex.App_Start
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.SetCorsPolicyProviderFactory(new CorsPolicyFactory());
            config.EnableCors();
            config.Filters.Add(new CustomExceptionFilter());
            config.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());
            // The invoice download actions write into this folder, so it is created at startup;
            // CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(HostingEnvironment.MapPath("~/DownloadFiles"));
        }
    }
}
