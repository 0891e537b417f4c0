/*
 * Exposes account endpoints under api/account. Each one hands the trackingId query value, or
 * nothing, to a data-access class and wraps the ResponseErrorDetails it returns in an HTTP 200
 * reply, so success or failure is read from the body, not the status. AllowAnonymous endpoints
 * build their data class with a null token. The others carry CustomAuthFilter, which decrypts the
 * Authorization header into the request property that _actualToke reads.
 */
using System;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using Project.Models.Model;
using System.Security.Claims;
using Project.Models.Functions;
using Project.Data;
using Project.Data.DAL;
using System.Data.SqlClient;
using System.Web;
using Newtonsoft.Json;
using DorneDex.Filters;

namespace DorneDex.Controllers
{
    [RoutePrefix("api/account")]
    public class AccountController : CustomAPIController
    {
        /// <summary>
        /// Without CustomAuthFilter no Authorization header is needed, and _actualToke must not be
        /// read here because the filter never stored the tokenInString entry.
        /// </summary>
        [AllowAnonymous]
        [HttpGet, Route("authenticate")]
        public HttpResponseMessage ValidateUser(string trackingId)
        {

            ResponseErrorDetails objResponseDetail =
                  new DALLogin(null).ValidateUserDAL(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        [HttpGet, Route("getRights"), CustomAuthFilter]
        public HttpResponseMessage GetUserRights()
        {
            ResponseErrorDetails objResponseDetail =
                  new DALLogin(_actualToke).GetUserRights();
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        [HttpGet, Route("getLoginsHistory"), CustomAuthFilter]
        public HttpResponseMessage GetUserLoginHistory()
        {
            ResponseErrorDetails objResponseDetail =
                  new DALLogin(_actualToke).getUserLoginHistory();
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        [AllowAnonymous]
        [HttpGet, Route("authenticates")]
        public HttpResponseMessage CreateInvoiceThroughEL(string trackingId)
        {

            // Creates an invoice through DALTransactions rather than DALLogin, and like
            // ValidateUser it runs without a token.
            ResponseErrorDetails objResponseDetail =
                  new DALTransactions(null).createELBasedInvoice(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        [HttpGet, Route("getUserEdit"), CustomAuthFilter]
        public HttpResponseMessage GetUserEditDetails(string trackingId)
        {
            ResponseErrorDetails objResponseDetail =
                  new DALLogin(_actualToke).getEditUserDetails(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        [HttpGet, Route("changepass"), CustomAuthFilter]
        public HttpResponseMessage SetUserPassowrd(string trackingId)
        {
            ResponseErrorDetails objResponseDetail =
                  new DALLogin(_actualToke).updateUserPassword(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        [HttpGet, Route("sendInvitation"), CustomAuthFilter]
        public HttpResponseMessage SendInvitationToUser(string trackingId)
        {
            DALEmailActivity obj = new DALEmailActivity();

            // The converted text must parse as a whole 64-bit number, or Convert.ToInt64 throws
            // and none of the reply below is built.
            trackingId = Project.Models.Functions.ExtensionFunctions.ToBase64ToString(trackingId);
            obj.userEmailsSending(Convert.ToInt64(trackingId));
            ResponseErrorDetails res = new ResponseErrorDetails();
            // The reply is fixed text, built after userEmailsSending returns whatever that call
            // did, as long as it did not throw.
            res.statusCode = 200;
            res.displayMsg = "Link Send Successfully";

            return Request.CreateResponse(HttpStatusCode.OK, res);
        }




    }
}
