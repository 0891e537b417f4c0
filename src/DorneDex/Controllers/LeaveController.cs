/*
 * Serves leave allocation, leave applications, meetings and muster reports under api/manageLeave.
 * Each action builds a fresh data-access object from the base controller's _actualToke, passes its
 * bound input through unchanged, and wraps the returned ResponseErrorDetails in a 200 response.
 * Every action but the custom report goes through DALManageLeave. POST actions take a JSON body,
 * while GET actions take a single trackingId from the query string.
 */
using DorneDex.Filters;
using Project.Data.DAL;
using Project.Models.Model;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace DorneDex.Controllers
{
    /// <summary>
    /// Like the other controller, every action here inherits this filter and the _actualToke value
    /// from CustomAPIController.
    /// </summary>
    [CustomAuthFilter]
    [RoutePrefix("api/manageLeave")]
    public class LeaveController : CustomAPIController
    {
        [HttpPost]
        [Route("leaveAllocation/Save")]
        public HttpResponseMessage SaveLeaveAllocation(List<tranLeaveAllocation> leaveAllocations)
        {
            // The allocation list is saved in a single data-layer call rather than one request per
            // item.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).SaveLeaveAllocation(leaveAllocations);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("leaveAllocation/Get")]
        public HttpResponseMessage GetLeaveAllocation(tranLeaveAllocation leaveAllocation)
        {
            // A single allocation object acts as the query for a lookup, so this is a POST even
            // though it only reads.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetLeaveAllocation(leaveAllocation);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("leaveapp/Save")]
        public HttpResponseMessage SaveLeaveApplication(tranLeaveApplication leaveapp)
        {
            ResponseErrorDetails response = new DALManageLeave(_actualToke).SaveLeaveApplication(leaveapp);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("leaveapp/Get")]
        public HttpResponseMessage GetLeaveApplicationList(tranLeaveApplication leaveApplication)
        {
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetLeaveApplicationList(leaveApplication);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("leaveapp/UpdateStatus")]
        public HttpResponseMessage UpdateLeaveStatusFromLeaveApplication(tranLeaveApplication leaveApplication)
        {
            // The route says UpdateStatus, but the call goes to SaveLeaveApplicationStatus with
            // the whole application object.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).SaveLeaveApplicationStatus(leaveApplication);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpGet]
        [Route("leaveapp/edit")]
        public HttpResponseMessage GetLeaveApplicationEdit(string trackingId)
        {
            // trackingId comes from the query string; if the client omits it, null is passed to
            // the data layer as is.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetLeaveAppForEdit(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }



        /// <summary>
        /// Clients must use the route spelling manageMetting exactly as written here.
        /// </summary>
        [HttpGet]
        [Route("manageMetting/get")]
        public HttpResponseMessage GetMeetingList(string trackingId)
        {
            // The grouping of the meeting list is done inside GetMeetingListGroupBy, not in this
            // controller.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetMeetingListGroupBy(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("manageMetting/Save")]
        public HttpResponseMessage SaveMeetings(TranMeetings meeting)
        {
            ResponseErrorDetails response = new DALManageLeave(_actualToke).SaveMeetings(meeting);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }



        [HttpGet]
        [Route("muster/get")]
        public HttpResponseMessage GetMusterDetails(string trackingId) 
        {
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetMusterData(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }
        [HttpGet]
        [Route("muster/getEssl")]
        public HttpResponseMessage GetESSLDeductionsUserWise(string trackingId)
        {
            // This route calls GetUserEsslDeductions, not GetMusterData, even though it shares the
            // muster prefix.
            ResponseErrorDetails response = new DALManageLeave(_actualToke).GetUserEsslDeductions(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpGet]
        [Route("muster/customEsslReport")]
        public HttpResponseMessage GetMusterCustomReport(string trackingId)
        {
            // This is the only action that uses DALMusterCustomReport instead of DALManageLeave,
            // calling its Report method with the trackingId.
            ResponseErrorDetails response = new DALMusterCustomReport(_actualToke).Report(trackingId);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }
    }
}
