/*
 * Serves save and fetch endpoints for the master lists, plus a shared delete and an extra lookup,
 * all under api/masters. Every Save action passes the posted body to one DALSaveMasters method.
 * Every get action passes an enum member name and the trackingId to DALGetMasters.DALGetMaster,
 * which picks the list by that name. Each call builds a fresh data-access object with the caller's
 * token, and each result goes back in an HTTP 200 reply.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DorneDex.Filters;
using Project.Data;
using Project.Data.DAL;
using Project.Models.Model;
using Project.Models.Model.Masters;

namespace DorneDex.Controllers
{
    /// <summary>
    /// Applied to the whole class, so every action needs an Authorization header; without one the
    /// filter answers with an empty ResponseErrorDetails and the action never runs.
    /// </summary>
    [CustomAuthFilter]
    [RoutePrefix("api/masters")]
    public class masterController : CustomAPIController
    {

        #region Invoice Type

        /// <summary>
        /// Web API binds the JSON body to MSTInvoiceType; if the body is empty the parameter is
        /// null, and it is passed on as is.
        /// </summary>
        [HttpPost, Route("invoiceType/Save")]
        public HttpResponseMessage SaveInvoiceType([FromBody] MSTInvoiceType invoiceType)
        {

            // Reading _actualToke parses the stored token JSON again for this call.
            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveInvoiceType(invoiceType);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("invoiceType/get")]
        public HttpResponseMessage GetInvoiceType(string trackingId)
        {
            // The enum member's name, here invoiceMaster, is the text key DALGetMaster uses, so
            // renaming an enum member changes what is sent.
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.invoiceMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }


        #endregion

        #region Email Accounts

        /// <summary>
        /// The posted body binds to MSTEmailAccount and is saved with the same token-scoped pattern
        /// as the invoice type.
        /// </summary>
        [HttpPost, Route("emailAccount/Save")]
        public HttpResponseMessage SaveEmailAccouns([FromBody] MSTEmailAccount emailAccount)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveEmailAccounts(emailAccount);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("emailAccount/get")]
        public HttpResponseMessage GetEmailAccount(string trackingId)
        {
            // The same lookup as the other get actions, keyed by emailAccMaster.
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.emailAccMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        #endregion

        #region Client


        [HttpPost, Route("client/Save")]
        public HttpResponseMessage SaveClient([FromBody] MSTClient client)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveClientMaster(client);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("client/get")]
        public HttpResponseMessage GetClient(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.clientMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion

        #region Partner

        /// <summary>
        /// SavePartners receives the bound MSTPartner; as with every save here, its outcome is read
        /// from the returned ResponseErrorDetails, not from the status.
        /// </summary>
        [HttpPost, Route("partner/Save")]
        public HttpResponseMessage SavePartners([FromBody] MSTPartner partner)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SavePartners(partner);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("partner/get")]
        public HttpResponseMessage GetPartner(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.partnerMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion

        #region Currency

        [HttpPost, Route("currency/Save")]
        public HttpResponseMessage SaveCurrency([FromBody] MSTCurrency currency)
        {

            // The MSTCurrency body goes to SaveCurrency under the caller's token.
            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveCurrency(currency);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("currency/get")]
        public HttpResponseMessage GetCurrency(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.currencyMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion
        #region User
        /// <summary>
        /// Binds to the User model rather than an MST class, but saving still goes through
        /// DALSaveMasters.
        /// </summary>
        [HttpPost, Route("user/Save")]
        public HttpResponseMessage SaveUser([FromBody] User user)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveUser(user);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("user/get")]
        public HttpResponseMessage GetUsersList(string trackingId)
        {
            // The userMaster key returns the user list for the given trackingId.
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.userMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion
        #region Format
        [HttpGet, Route("format/get")]
        public HttpResponseMessage GetInputFormat(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.formatMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        /// <summary>
        /// The route segment is lowercase save; Web API attribute routes match case-insensitively,
        /// so clients may use either case.
        /// </summary>
        [HttpPost, Route("format/save")]
        public HttpResponseMessage SaveInputFormat([FromBody] MSTInputFormat inFormat)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveFormatInput(inFormat);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }
        #endregion


        #region Leave Type
        [HttpPost, Route("leaveType/Save")]
        public HttpResponseMessage SaveLeaveType([FromBody] MSTLeaveType leaveType)
        {

            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveLeaveType(leaveType);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("leaveType/get")]
        public HttpResponseMessage GetLeaveType(string trackingId)
        {
            // leaveType is the only key without a Master suffix, and it is still passed by its
            // enum name.
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.leaveType.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion
        #region Holiday
        [HttpPost, Route("holiday/Save")]
        public HttpResponseMessage SaveHoliday([FromBody] MSTHoliday holiday)
        {

            // The MSTHoliday body goes to SaveHoliday like the other master saves.
            ResponseErrorDetails objResponseDetail = new DALSaveMasters(_actualToke).SaveHoliday(holiday);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);

        }

        [HttpGet, Route("holiday/get")]
        public HttpResponseMessage GetHoliday(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).DALGetMaster(mastersShotNames.masteres.holidayMaster.ToString(), trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
        #endregion







        /// <summary>
        /// One GET endpoint deletes for all masters; DALGetMasters.CommonDelete decides which list
        /// and row are affected from trackingId alone.
        /// </summary>
        [HttpGet, Route("delete")]
        public HttpResponseMessage CommonDelete(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).CommonDelete(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }

        /// <summary>
        /// Passes trackingId to GetTranOtherMasters instead of DALGetMaster, so no enum key is
        /// involved.
        /// </summary>
        [HttpGet, Route("getOtherMasters")]
        public HttpResponseMessage TranMasters(string trackingId)
        {
            ResponseErrorDetails objResponseDetail = new DALGetMasters(_actualToke).GetTranOtherMasters(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, objResponseDetail);
        }
    }
}
