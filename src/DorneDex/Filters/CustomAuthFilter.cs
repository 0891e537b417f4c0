using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Project.Models.Functions;
using Project.Models.Model;

namespace DorneDex.Filters
{
    /// <summary>
    /// A custom authorization filter that reads the encrypted token from the Authorization header,
    /// decrypts it and keeps it in the request properties; it runs when it is present
    /// on an Api controller or action
    /// </summary>
    public class CustomAuthFilter : AuthorizationFilterAttribute
    {
        /// <summary>
        /// if the authorization header is present its decrypted value is stored and authorization goes on,
        /// if not the request is answered with an empty error detail
        /// </summary>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // This empty detail is the whole reply when the header is missing.
            ResponseErrorDetails dt = new ResponseErrorDetails();

            //get the authorization header value from the request
            if (actionContext.Request.Headers.Authorization != null)
            {
                var actualTokeValue = actionContext.Request.Headers.Authorization.Parameter;
                // Only the header's parameter is decrypted, and the scheme word before it is
                // ignored. The result is stored under "tokenInString", and whatever reads the
                // token must use that exact key.
                string json = AppSettingsGet.Decrypt(actualTokeValue);
                actionContext.Request.Properties["tokenInString"] = json;
                base.OnAuthorization(actionContext);
            }
            else
            {
                // Setting Response ends the pipeline here. With no status given, CreateResponse
                // answers 200 OK, so a missing header is not signalled by the status code.
                actionContext.Response = actionContext.Request.CreateResponse<ResponseErrorDetails>(dt);
                return;
            }
        }
    }

}
