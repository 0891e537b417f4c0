/*
 * Exposes timesheet-import and attendance-management endpoints under api/handShake as thin
 * pass-throughs. Each POST body is handed to a new DALHandShake built from the base controller's
 * _actualToke, and its ResponseErrorDetails result is sent back. No state is shared between
 * requests.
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
    /// Attributes on the class apply to every action below, so each route passes through this
    /// filter first.
    /// </summary>
    [CustomAuthFilter]
    [RoutePrefix("api/handShake")]
    public class HandShakeController : CustomAPIController
    {

        [HttpPost]
        [Route("importTS/Save")]
        public HttpResponseMessage SaveTimesheetExcelData(List<tsImport> tsJson)
        {

            // The whole imported list goes to the data layer in one call, so any per-row handling
            // happens there.
            ResponseErrorDetails response = new DALHandShake(_actualToke).SaveTimesheetImport(tsJson);
            // The status is 200 on every path through this action, so clients must read the
            // outcome from the ResponseErrorDetails body.
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("importTS/manageAttendanceList")]
        public HttpResponseMessage GetManageAttendanceList(tranEsslTimesheetData tsJson)
        {
            ResponseErrorDetails response = new DALHandShake(_actualToke).GetManageAttendanceList(tsJson);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("importTS/manageAttendance")]
        public HttpResponseMessage GetManageAttendance(tranEsslTimesheetData tsJson)
        {
            ResponseErrorDetails response = new DALHandShake(_actualToke).GetManageAttendance(tsJson);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

        [HttpPost]
        [Route("importTS/saveManageAttendance")]
        public HttpResponseMessage SaveManageAttendance(tranEsslTimesheetData tsJson)
        {
            ResponseErrorDetails response = new DALHandShake(_actualToke).SaveManageAttendance(tsJson);
            return Request.CreateResponse(HttpStatusCode.OK, response);
        }

    }
}
