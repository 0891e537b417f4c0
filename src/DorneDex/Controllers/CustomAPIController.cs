/*
 * Base class for the API controllers. It gives each action the caller's token, parsed from the
 * JSON text that CustomAuthFilter stored in the request, and the application's root folder path.
 */
using Newtonsoft.Json;
using Project.Models.Functions;
using Project.Models.Model;
using System.Web.Http;
using System.Web.Hosting;

namespace DorneDex.Controllers
{
    public class CustomAPIController : ApiController
    {

        private tokenDetails __actualToke;
        public tokenDetails _actualToke
        {
            get
            {
                string res = Request.Properties["tokenInString"].ToString();
                // Text without a closing brace is not parsed, so the getter returns whatever was
                // last assigned, or null if nothing was.
                if (res.Contains("}"))
                {
                    __actualToke = JsonConvert.DeserializeObject<tokenDetails>(res);

                }
                return __actualToke;
            }
            set { this.__actualToke = value; }
        }

        private string __getServerPath;
        public string getServerPath
        {
            get
            {
                // Recomputed on every read, so a value assigned through the setter is overwritten.
                __getServerPath = HostingEnvironment.MapPath("~");

                return __getServerPath;
            }
            set { __getServerPath = value; }
        }
    }
}
