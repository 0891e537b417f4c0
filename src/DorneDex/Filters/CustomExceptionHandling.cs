using Project.Models.Model;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Filters;
using System.Web.Http.Results;

namespace DorneDex.Filters
{
    /// <summary>
    /// Global filter to handle exceptions from api Service 
    /// 
    /// </summary>
    public class CustomExceptionFilter : ExceptionFilterAttribute
    {
        /// Method to handle exceptions
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // Action exceptions answer 500 with an empty body. This differs from
            // GlobalExceptionHandler, which answers 200 with errorMsg set.
            actionExecutedContext.Response = new HttpResponseMessage(HttpStatusCode.InternalServerError);
        }
    }

    /// <summary>
    /// Global handler for unhandled exceptions
    /// 
    /// </summary>
    public class GlobalExceptionHandler : ExceptionHandler
    {
        //to handle global exceptions
        public override void Handle(ExceptionHandlerContext context)
        {
            ResponseErrorDetails dt = new ResponseErrorDetails();
            dt.errorMsg = "unhandled error occocured";
            // Unhandled errors reach clients as 200 OK plus errorMsg, the same shape as a normal
            // reply, so only the body tells them apart.
            context.Result = new ResponseMessageResult(context.Request.CreateResponse(HttpStatusCode.OK, dt));
            base.Handle(context);
        }
    }
}
