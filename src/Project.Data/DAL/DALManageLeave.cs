/*
 * Data access for leave allocation, leave applications, meetings and the monthly attendance
 * muster. Each public method builds a SqlParameter array, runs a stored procedure through
 * SqlHelper, maps the returned rows into model lists and puts the serialized result into the
 * shared responseErrorDetails. Most procedures also declare @statusCode, @errorMsg and @displayMsg
 * outputs, which SetOutPutVariables copies back into responseErrorDetails once the reader is
 * closed. The muster methods merge one month of timesheet rows, leave applications, holidays and
 * meetings into a cell per employee per day, with HTML fragments and inline CSS for display. The
 * instance keeps one result object and the caller's token, so each call overwrites what earlier
 * calls on the same object left there.
 */
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using Project.Models.Functions;
using Project.Models.Model;
using Project.Models.Model.Masters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Project.Data.DAL
{
    /// <summary>
    /// Inherits the connection string lookup, row mapping and save message from DALCommon. Output
    /// parameters are copied through a fresh DALCommon on every call, not through this instance.
    /// </summary>
    public class DALManageLeave:DALCommon
    {
        /// <summary>
        /// Shared result object that every ResponseErrorDetails method returns. Private helpers
        /// such as changeLeaveStatus and the muster loaders overwrite it through
        /// SetOutPutVariables, so the status they leave is what the public caller sees unless it is
        /// replaced later.
        /// </summary>
        ResponseErrorDetails responseErrorDetails;
        tokenDetails _tokenData;
        /// <summary>
        /// TimeSpan.Parse("0") gives a zero span. It is the reference for "no punch or no time
        /// recorded" in the muster styling helpers.
        /// </summary>
        private TimeSpan zeroTimesspan = TimeSpan.Parse("0");


        /// <summary>
        /// The token is stored as given, without a null check. Methods that read _tokenData.userId
        /// inside a try turn a null token into a NullReferenceException, which ReturnResponse then
        /// converts into an error response.
        /// </summary>
        public DALManageLeave(tokenDetails token)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();
        }
        #region ::: Leave Allocation
        /// <summary>
        /// Save leave Allocation
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails SaveLeaveAllocation(List<tranLeaveAllocation> leaveAllocations)
        {
            // Serialization, the database call and output mapping all sit in this try, so any
            // exception reaches the caller as ReturnResponse(ex.Message) and is never rethrown.
            try
            {
                // The whole allocation list goes to the procedure as one JSON string in @data, so
                // the property names of tranLeaveAllocation form the contract with
                // usp_saveLeaveAllocation. The Size of int.MaxValue on the message outputs lets
                // them return text of any length.
                SqlParameter[] param = new SqlParameter[] { 
                 new SqlParameter("@data", JsonConvert.SerializeObject(leaveAllocations)),
                 new SqlParameter("@createdBy",_tokenData.userId), 
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveLeaveAllocation", param);
                // Only the id of the first mapped row is read below, to decide whether the save
                // produced a record.
                List<MSTInvoiceType> resultList = DataReaderMapToList<MSTInvoiceType>(result);
                // The reader must be closed before SetOutPutVariables runs, because ADO.NET fills
                // output parameter values only after the reader is closed.
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                // A first row with id greater than zero, for example 17, replaces the message with
                // _saveSuccess. An empty result or an id of 0 keeps the @displayMsg text the
                // procedure returned.
                responseErrorDetails.displayMsg = resultList.Count > 0 && resultList.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                // Content is {error:false} whatever the status code is, so callers have to read
                // statusCode to find out whether the save failed.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { error = false });
            }
            catch (Exception ex)
            {
                // Replaces the whole shared result with an error response built from the exception
                // message.
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        #endregion :::




        #region ::: Leave Application
        /// <summary>
        /// Changes the status of one application through changeLeaveStatus. That helper writes the
        /// procedure's outputs into responseErrorDetails before the status check below reads them.
        /// </summary>
        public ResponseErrorDetails SaveLeaveApplicationStatus(tranLeaveApplication leaveApplication)
        {
            try
            {

                // The applicant's userId and the acting user's token userId are passed separately,
                // as @userId and @createdBy.
                this.changeLeaveStatus(leaveApplication.applicationId, leaveApplication.applicationStatus, leaveApplication.userId, _tokenData.userId);

                // The fixed success text is used only on status 200. Any other status keeps the
                // message the procedure returned.
                if (responseErrorDetails.statusCode == 200)
                {
                    responseErrorDetails.displayMsg = "Updated Successfully";
                }
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { error = false });
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Returns the first row of usp_getLeaveEdit as a JSON object. When no row comes back,
        /// FirstOrDefault yields null and responseContent becomes the JSON literal null.
        /// </summary>
        public ResponseErrorDetails GetLeaveAppForEdit(string trackingId)
        {
            try
            {
                // The incoming value is passed through ToBase64ToString, and the converted string
                // is what goes to @id.
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] param = new SqlParameter[] { new SqlParameter("@id", trackingId),
                 
                 new SqlParameter("@createdBy", _tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getLeaveEdit", param);
                List<tranLeaveApplication> resultList = DataReaderMapToList<tranLeaveApplication>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);


                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList.FirstOrDefault());
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Returns the deduction totals of one user for a year range, taken from the first returned
        /// row.
        /// </summary>
        public ResponseErrorDetails GetUserEsslDeductions(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                // The converted string needs at least three comma-separated parts in the order id,
                // from year, to year. With fewer parts the indexing below throws, and the catch
                // turns that into an error response.
                var filter = trackingId.Split(',');
                // Unlike the other procedures in this class, no status or message outputs are
                // declared here.
                SqlParameter[] param = new SqlParameter[] { new SqlParameter("@id", filter[0]),
                new SqlParameter("@fromyear", filter[1]),
                new SqlParameter("@toYear", filter[2]),
                 
                 new SqlParameter("@createdBy", _tokenData.userId)
                  
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getESSLUserSpecificDeductions", param);
                List<tranEsslTimesheetData> resultList = DataReaderMapToList<tranEsslTimesheetData>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);


                // Only six deduction fields of the first row are projected. When no row comes back
                // the result is the JSON literal null.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList.Select(x => new {
                    x.userId,
                    x.tsLeaveDeduction,
                    x.esslEarlyGoiningDeduction,
                    x.esslLateMarkDeduction,
                    x.esslTotalHoursNotCompleted,
                    x.esslInOutMissing
                }).FirstOrDefault());
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Save leave Application
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails SaveLeaveApplication(tranLeaveApplication leaveapp)
        {
            try
            {
                // Starts from GetSecondSatruday for the month and year of fromDate. The step below
                // can replace this date.
                var secondsat = GetSecondSatruday(leaveapp.fromDate.Month, leaveapp.fromDate.Year);
                // Filter JSON for holidays of type 'Working Saturday' whose date falls between
                // fromDate and toDate inclusive. The dates are written as yyyy-MM-dd, and the JSON
                // is passed to GetMastersList after ToBase64.
                var jsonFilter = "{\"orderBy\":\"names asc\",\"whereClause\":\" where holidayType='Working Saturday' and holidayDate between '" + leaveapp.fromDate.ToString("yyyy-MM-dd") + "' and '" + leaveapp.toDate.ToString("yyyy-MM-dd") + "'\"}";
                var holidaysList = new DALGetMasters(_tokenData).GetMastersList<MSTHoliday>(mastersShotNames.masteres.MSTHoliday.ToString(), jsonFilter.ToBase64());
                // When such a holiday exists inside the leave range, the first one returned takes
                // the place of secondsat.
                if (holidaysList.Count() > 0)
                {
                    // Formatting the date as yyyy-MM-dd and parsing it back drops any time of day,
                    // so the comparisons below work on whole dates.
                    secondsat = Convert.ToDateTime(holidaysList.FirstOrDefault().holidayDate.ToString("yyyy-MM-dd"));
                }

                // Looks up the applicant by userId to read the team type.
                string filter = "{\"orderBy\":\"fullName asc\",\"whereClause\":\" where userId=" + leaveapp.userId + "\"}";
                // FirstOrDefault returns null when no user matches, and reading teamType then
                // throws. The catch turns this into an error response. Applicants whose teamType
                // is exactly "Admin Team" skip the recalculation.
                if (new DALGetMasters(_tokenData).GetMastersList<User>(mastersShotNames.masteres.User.ToString(), filter.ToBase64()).FirstOrDefault().teamType != "Admin Team")
                {
                    // Recalculation runs only when the range does not contain secondsat. Example:
                    // with secondsat on day 10, a leave from day 3 to day 5 is recalculated, while
                    // a leave from day 8 to day 12 keeps the total sent by the client.
                    if (leaveapp.fromDate > secondsat || leaveapp.toDate < secondsat)
                    {
                        if (leaveapp.leaveTypeId == (int)leaveType.EarnedLeave)
                        {
                            // Earned leave becomes the whole-day difference plus 0.5. For a leave
                            // from day 3 to day 5, TotalDays is 2, giving 2.5.
                            leaveapp.totalLeaveTakenDays = (decimal)(leaveapp.toDate - leaveapp.fromDate).TotalDays + 0.5M;
                        }
                        if (leaveapp.leaveTypeId == (int)leaveType.SickLeave)
                        {
                            // Sick leave becomes the difference plus 2. For a leave from day 3 to
                            // day 5 this gives 4.
                            leaveapp.totalLeaveTakenDays = (decimal)(leaveapp.toDate - leaveapp.fromDate).TotalDays + 2;
                        }

                    }
                }
                // Runs after the branches above and for every team, so for a timesheet deduction
                // the entered deductionInput always wins over any computed total.
                if (leaveapp.leaveTypeId == (int)leaveType.TimesheetDeduction)
                {
                    leaveapp.totalLeaveTakenDays = leaveapp.deductionInput;
                }

                // Every field of the application is sent as-is except totalLeaveTakenDays, which
                // may have been recalculated above. @id carries applicationId.
                SqlParameter[] param = new SqlParameter[] { new SqlParameter("@id", leaveapp.applicationId),
                 new SqlParameter("@userId", leaveapp.userId),
                 new SqlParameter("@finYear", leaveapp.finYear), 
                 new SqlParameter("@leaveTypeId",leaveapp.leaveTypeId),
                 new SqlParameter("@fromDate",leaveapp.fromDate),
                  new SqlParameter("@toDate",leaveapp.toDate),
                  
                  new SqlParameter("@fromDayType",leaveapp.fromDayType),
                 new SqlParameter("@toDayType",leaveapp.toDayType),
                 
                 new SqlParameter("@reason",leaveapp.reason),
                 new SqlParameter("@approverComment",leaveapp.approverComment),
                 new SqlParameter("@applicationStatus",leaveapp.applicationStatus),
                  new SqlParameter("@totalLeaveTakenDays",leaveapp.totalLeaveTakenDays),
                   new SqlParameter("@halfFirstDayFromTime",leaveapp.halfFirstDayFromTime),
                   new SqlParameter("@halfFirstDayToTime",leaveapp.halfFirstDayToTime),
                   new SqlParameter("@halfLastDayFromTime",leaveapp.halfLastDayFromTime),
                   new SqlParameter("@halfLastDayToTime",leaveapp.halfLastDayToTime),
                   
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                // The procedure's first result set is mapped only so the id of its first row can
                // be checked.
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveLeaveApplication", param);
                List<MSTInvoiceType> resultList = DataReaderMapToList<MSTInvoiceType>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                // Both a 200 status and a first row with a positive id are needed for the standard
                // save message. Otherwise the procedure's message stays.
                if (responseErrorDetails.statusCode == 200)
                {
                    responseErrorDetails.displayMsg = resultList.Count > 0 && resultList.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                }
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { error = false });
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Returns every allocation row matching the finance year, leave type, user and designation
        /// filters as a JSON array. With no rows the content is [].
        /// </summary>
        public ResponseErrorDetails GetLeaveAllocation(tranLeaveAllocation leaveAllocation)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[] { 
                 new SqlParameter("@finYear", leaveAllocation.finYear), 
                new SqlParameter("@leaveTypeId",leaveAllocation.leaveTypeId),
                 new SqlParameter("@userId", leaveAllocation.userId),
                 new SqlParameter("@userDesignation", leaveAllocation.userDesignation),
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getLeaveAllocation", param);
                List<tranLeaveAllocation> resultList = DataReaderMapToList<tranLeaveAllocation>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Get Leave Application List
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails GetLeaveApplicationList(tranLeaveApplication leaveApplication)
        {
            try
            {
                // The filter values are forwarded unchanged; how empty or zero filters are handled
                // is left to usp_getLeaveApplicationList.
                SqlParameter[] param = new SqlParameter[] { 
                 new SqlParameter("@finYear", leaveApplication.finYear), 
                new SqlParameter("@leaveTypeId",leaveApplication.leaveTypeId),
                 new SqlParameter("@userId", leaveApplication.userId),
                 new SqlParameter("@applicationStatus", leaveApplication.applicationStatus),
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                // All matching rows are serialized as a list, so an empty result gives [] and not
                // null.
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getLeaveApplicationList", param);
                List<tranLeaveApplication> resultList = DataReaderMapToList<tranLeaveApplication>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }




        #endregion :::



        #region ::: Meetings
        /// <summary>
        /// Get Meeting List
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails GetMeetingList(string trackingId)
        {
            try
            {
                // The converted string is used directly as @userId, while both date filters are
                // sent as empty strings.
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] param = new SqlParameter[] { 
                 new SqlParameter("@userId", trackingId),
                 new SqlParameter("@fromDate", ""),
                  new SqlParameter("@toDate", ""),
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getMeetingList", param);
                List<TranMeetings> resultList = DataReaderMapToList<TranMeetings>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                // The full meeting list is returned as a JSON array in responseContent.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList);

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Get Meeting List
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails GetMeetingListGroupBy(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                // Unlike GetUserEsslDeductions, this value is split on semicolons and needs three
                // parts: user id, from date, to date. Missing parts throw inside the try.
                var filter = trackingId.Split(';');
                SqlParameter[] param = new SqlParameter[] { 
                 new SqlParameter("@userId", filter[0]),
                 new SqlParameter("@fromDate", filter[1]),
                  new SqlParameter("@toDate", filter[2]),
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getMeetingListGroupBy", param);
                List<TranMeetings> resultList = DataReaderMapToList<TranMeetings>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList);

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Save Meeting
        /// </summary>
        /// <returns></returns>
        public ResponseErrorDetails SaveMeetings(TranMeetings saveObj)
        {
            try
            {
                // @userIds is sent as the single value held in saveObj.userIds, so one call
                // carries all attendees of the meeting.
                SqlParameter[] param = new SqlParameter[] {
                 new SqlParameter("@fromDate", saveObj.fromDate),
                  new SqlParameter("@toDate", saveObj.toDate),
                 new SqlParameter("@isAllDay",saveObj.isAllDay),
                 new SqlParameter("@fromTime",saveObj.fromTime),
                 new SqlParameter("@toTime",saveObj.toTime),
                 new SqlParameter("@meetingNote",saveObj.meetingNote),
                 new SqlParameter("@userIds",saveObj.userIds),
                 new SqlParameter("@mlocation",saveObj.mlocation),
                 new SqlParameter("@groupId",saveObj.groupId),
                 new SqlParameter("@createdBy",_tokenData.userId),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
                SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveMeeting", param);
                List<TranMeetings> resultList = DataReaderMapToList<TranMeetings>(result);
                result.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
                // Content is whatever rows usp_saveMeeting returns, serialized as a list, not a
                // success flag.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(resultList);

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }


        #endregion :::
        #region ::: Muster 

        /// <summary>
        /// The converted trackingId is parsed as JSON with reportType, month, year and totalDays.
        /// For "ALL" the full combined grid is built elsewhere. Otherwise one cell is produced per
        /// employee for each day 1..totalDays, followed by a summary cell with singleDate 0.
        /// </summary>
        public ResponseErrorDetails GetMusterData(string trackingId)
        {
            try
            {
                // Three fixed thresholds are used below. An in-time after 12:00 gets an orange
                // background, an essl total under 8 hours counts as not completed, and timesheet
                // time under 5 hours is shown in red.
                TimeSpan maxHoursGreen = TimeSpan.Parse("12:00");
                TimeSpan MinHourssOrange = TimeSpan.Parse("08:00");
                TimeSpan minimumHoursRequired = TimeSpan.Parse("05:00");
                trackingId = trackingId.ToBase64ToString();
                // Values are read from the dynamic JSON at run time, so a property name that
                // differs from month, year, totalDays or reportType only fails when it is used.
                dynamic filter = JsonConvert.DeserializeObject(trackingId);
                string reportType = Convert.ToString(filter.reportType);
                if (reportType == "ALL")
                {
                    // The "ALL" report returns early with its own grid. No month loop or output
                    // mapping from this method runs for it.
                    var x = createMusterWithAllRows(trackingId);

                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(x);
                    return responseErrorDetails;
                }

                int month = Convert.ToInt32(filter.month);
                int year = Convert.ToInt32(filter.year);
                // Both loaders write their procedure outputs into the shared responseErrorDetails,
                // and that same object is returned at the end.
                List<tranEsslTimesheetData> esslTimesheetData = this.getEsslTimesheetDataForMuster(month, year);
                List<tranLeaveApplication> leaveData = this.getLeaveApplicationForMuster(month, year);
                List<MSTHoliday> holidayData = new DALGetMasters(_tokenData).GetHolidayByMonthYear(month, year);
                // The day count comes from the request, not from the calendar. A value larger than
                // the real month length makes the DateTime constructor below throw, and the catch
                // returns an error response.
                int daysInMonth = Convert.ToInt32(filter.totalDays);
                // Employees are taken only from timesheet rows, so a person with leave but no
                // timesheet row in the month gets no cells.
                List<string> uniqueEmployees = esslTimesheetData.Select(x => x.employeeName).Distinct().ToList();
                List<MusterDisplay> displayMuster = new List<MusterDisplay>();
                foreach (var emp in uniqueEmployees)
                {
                    // The sum of deductions is added to only in the Attendance branch and becomes
                    // that report's summary cell.
                    decimal totalDeduction = 0;
                    List<tranEsslTimesheetData> empTimesheetData = esslTimesheetData.Where(x => x.employeeName == emp).ToList();
                    TimeSpan totalTime = TimeSpan.Parse("0");
                    for (int day = 1; day <= daysInMonth; day++)
                    {
                        // Only the day number is matched, so the rows returned for the month are
                        // assumed to belong to the requested month and year. When no row exists,
                        // all times below stay zero.
                        var singleEmpDate = empTimesheetData.FirstOrDefault(x => x.logDate.Day == day);
                        var displayObj = new MusterDisplay();
                        TimeSpan esslFromTime = TimeSpan.Parse("0");
                        TimeSpan esslToTime = TimeSpan.Parse("0");
                        TimeSpan esslTotalTime = TimeSpan.Parse("0");
                        TimeSpan timesheetTime = TimeSpan.Parse("0");
                        var currentDate = new DateTime(year, month, day);
                        if (singleEmpDate != null)
                        {
                            // When manual adjustment is set, the manually entered in, out and
                            // total times are used instead of the device values.
                            if (singleEmpDate.esslManulAdjust.GetValueOrDefault())
                            {
                                // Each value is turned into text and parsed with the "g" format in
                                // the current culture. When parsing fails, TryParseExact leaves
                                // TimeSpan.Zero, so the day behaves like a day with no punch.
                                TimeSpan.TryParseExact(singleEmpDate.esslManualFromTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslFromTime);
                                TimeSpan.TryParseExact(singleEmpDate.esslManualToTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslToTime);
                                TimeSpan.TryParseExact(singleEmpDate.esslManualTotalTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTotalTime);
                            }
                            else
                            {
                                TimeSpan.TryParseExact(singleEmpDate.esslFromTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslFromTime);
                                TimeSpan.TryParseExact(singleEmpDate.esslToTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslToTime);
                                TimeSpan.TryParseExact(singleEmpDate.esslTotalTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTotalTime);
                            }
                            // Timesheet time follows the same rule: the manual time when
                            // tsManualAdjust is set, otherwise tsTotalTime.
                            TimeSpan.TryParseExact(singleEmpDate.tsManualAdjust.GetValueOrDefault() ? singleEmpDate.tsManulTime.ToString() : singleEmpDate.tsTotalTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out timesheetTime);
                        }
                        // A zero total counts as completed, so only days with some recorded time
                        // below 8 hours are marked. Example: 07:30 is not completed and is shown
                        // in red, while 00:00 or 08:10 is completed.
                        bool hoursCompleted = esslTotalTime == TimeSpan.Zero || esslTotalTime >= MinHourssOrange;
                        // Leave matches by employee name with an inclusive date range. When ranges
                        // overlap, the first returned application wins.
                        var leaveFound = leaveData.Where(x => x.employeeName == emp && (currentDate >= x.fromDate && currentDate <= x.toDate)).FirstOrDefault();
                        if (reportType == "Daily IN/OUT")
                        {
                            if (leaveFound != null)
                            {
                                displayObj.style = "border:1px solid #bcbcbc;";
                                displayObj.displayText = leaveFound.leaveType;
                            }
                            else
                            {
                                // The text turns red when in and out are equal and nonzero (a
                                // single punch), for example 09:15 and 09:15, or when hours are
                                // not completed. The background turns orange when the in-time is
                                // later than 12:00.
                                displayObj.style = "border:1px solid #bcbcbc;" + ((esslFromTime == esslToTime && esslFromTime > zeroTimesspan) || !hoursCompleted ? "color:red;" : "") + (esslFromTime > maxHoursGreen ? "background:orange;" : "");
                                // The in, out and total times are stacked as three divs in hh:mm
                                // form.
                                displayObj.displayText = "<div>" + esslFromTime.ToString(@"hh\:mm") + "</div><div>" + esslToTime.ToString(@"hh\:mm") + "</div><div>" + esslTotalTime.ToString(@"hh\:mm") + "</div>";
                            }
                        }
                        else if (reportType == "Daily Total Time")
                        {
                            if (leaveFound != null)
                            {
                                displayObj.style = "border:1px solid #bcbcbc;";
                                displayObj.displayText = leaveFound.leaveType;
                            }
                            else
                            {
                                // A leave day shows the leave type. Other days show only the total
                                // time, in red when it is under 8 hours but not zero.
                                displayObj.style = "border:1px solid #bcbcbc;" + (!hoursCompleted ? "color:red;" : "");
                                displayObj.displayText = esslTotalTime.ToString(@"hh\:mm");
                            }
                        }
                        else if (reportType == "Timesheet")
                        {
                            // Days without a row have zero time, which is under 5 hours, so they
                            // also show 00:00 in red. This branch does not check for leave.
                            displayObj.style = "border:1px solid #bcbcbc;" + (timesheetTime < minimumHoursRequired ? "color:red;" : "");
                            displayObj.displayText = timesheetTime.ToString(@"hh\:mm");
                        }
                        else if (reportType == "Attendance")
                        {
                            displayObj.style = "border:1px solid #bcbcbc;";
                            displayObj.displayText = "";
                            List<string> displayText = new List<string>();
                            // Weekends stay blank, and deductions on weekend rows are not added to
                            // totalDeduction.
                            if (currentDate.DayOfWeek == DayOfWeek.Saturday || currentDate.DayOfWeek == DayOfWeek.Sunday)
                            {
                                displayObj.displayText = "";
                            }
                            else if (singleEmpDate != null)
                            {
                                if (leaveFound != null)
                                {
                                    displayText.Add("<div style='color:blue;'>" + leaveFound.leaveType + "</div>");
                                }
                                // Each positive deduction is added to the running sum and shown in
                                // its own colour: bold red for timesheet, red for late mark, bold
                                // orange for early going.
                                if (singleEmpDate.tsLeaveDeduction > 0)
                                {
                                    totalDeduction += singleEmpDate.tsLeaveDeduction;
                                    displayText.Add("<div style='color:red;font-weight:600;'>" + singleEmpDate.tsLeaveDeduction.ToString() + "</div>");
                                }
                                if (singleEmpDate.esslLateMarkDeduction > 0)
                                {
                                    totalDeduction += singleEmpDate.esslLateMarkDeduction;
                                    displayText.Add("<div style='color:red;'>" + singleEmpDate.esslLateMarkDeduction.ToString() + "</div>");
                                }
                                if (singleEmpDate.esslEarlyGoiningDeduction > 0)
                                {
                                    totalDeduction += singleEmpDate.esslEarlyGoiningDeduction;
                                    displayText.Add("<div style='color:orange;font-weight:600;'>" + singleEmpDate.esslEarlyGoiningDeduction.ToString() + "</div>");
                                }
                            }
                            // The text is replaced only when at least one line was added, so a
                            // weekday with nothing to show stays blank.
                            if (displayText.Count() > 0)
                            {
                                displayObj.displayText = string.Join("", displayText);
                            }
                        }
                        // This runs after every report branch, so for dates after now the cell
                        // shows only the leave type in blue, or nothing. Today's date at midnight
                        // is not later than now and keeps its normal content.
                        if (currentDate > DateTime.Now)
                        {
                            displayObj.style = "border:1px solid #bcbcbc;" + (leaveFound != null ? "color:blue;" : "");
                            displayObj.displayText = leaveFound != null ? leaveFound.leaveType : "";
                        }
                        // Dates are compared as short date strings to ignore time of day. Holidays
                        // other than "Working Saturday" replace the style with a green background
                        // and, in Attendance, clear the text.
                        if (holidayData.Where(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday").FirstOrDefault() != null)
                        {
                            if (reportType == "Attendance")
                            {
                                displayObj.displayText = "";
                            }
                            displayObj.style = "background-color:lightGreen;border:1px solid #bcbcbc;";
                        }
                        displayObj.employeeName = emp;
                        // singleDate holds the day of the month; the value 0 is kept for the
                        // summary cell added after the day loop.
                        displayObj.singleDate = day;
                        displayMuster.Add(displayObj);
                        // The essl total is added for every day, including leave, holiday and
                        // future days whose cell does not show it.
                        totalTime += esslTotalTime;
                    }

                    MusterDisplay totalRow = new MusterDisplay();
                    totalRow.employeeName = emp;
                    totalRow.singleDate = 0;
                    totalRow.style = "border:1px solid #bcbcbc;text-align:center;font-weight:100;";
                    // Whole hours are truncated and the minutes component is appended without zero
                    // padding. Example: 37 hours 45 minutes gives "37:45", and 37 hours 5 minutes
                    // gives "37:5".
                    double totalHours = Math.Truncate(totalTime.TotalHours);
                    if (reportType == "Attendance")
                    {
                        // For Attendance the summary cell holds the summed deductions instead of a
                        // time.
                        totalRow.displayText = totalDeduction.ToString();
                    }
                    else
                    {
                        totalRow.displayText = string.Format("{0}:{1}", totalHours, totalTime.Minutes);
                    }
                    displayMuster.Add(totalRow);
                }

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(displayMuster);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;

        }
        /// <summary>
        /// Builds the combined grid: each cell stacks punches, timesheet time, deduction figures, a
        /// leave label and a meeting marker, with yellow for non-working weekend days and green for
        /// holidays. Each employee ends with a blank cell whose singleDate is 0.
        /// </summary>
        private List<MusterDisplay> createMusterWithAllRows(string trackingId)
        {

            dynamic filter = JsonConvert.DeserializeObject(trackingId);
            int month = Convert.ToInt32(filter.month);
            int year = Convert.ToInt32(filter.year);

            var esslTimesheetData = this.getEsslTimesheetDataForMuster(month, year);
            var leaveData = this.getLeaveApplicationForMuster(month, year);
            List<MSTHoliday> holidayData = new DALGetMasters(_tokenData).GetHolidayByMonthYear(month, year);
            // Meetings are fetched through a separate instance with a null token.
            // GetMeetingMonthWise does not read the token, so this call works.
            var meetingDate = new DALManageLeave(null).GetMeetingMonthWise(month, year);
            var uniqueEmployees = esslTimesheetData.Select(x => x.employeeName).Distinct().ToList();
            int daysInMonth = Convert.ToInt32(filter.totalDays);
            // The first "Working Saturday" holiday of the month, if there is one, replaces the
            // computed date. Only its day number is used below.
            var secondSaturday = GetSecondSatruday(month, year);
            if (holidayData.Where(x => x.holidayType == "Working Saturday").ToList().Count() > 0)
            {
                secondSaturday = holidayData.Where(x => x.holidayType == "Working Saturday").ToList().FirstOrDefault().holidayDate;
            }
            List<MusterDisplay> displayMuster = new List<MusterDisplay>();
            foreach (var emp in uniqueEmployees)
            {
                for (int day = 1; day <= daysInMonth; day++)
                {
                    var displayObj = new MusterDisplay();
                    displayObj.employeeName = emp;
                    displayObj.singleDate = day;
                    List<string> mainStyle = new List<string>();
                    List<string> displayText = new List<string>();
                    mainStyle.Add("border:1px solid #bcbcbc;");
                    bool isWeekDay = false;
                    bool isHoliday = false;
                    var currentDate = new DateTime(year, month, day);
                    // A day without a row gets an empty row that carries the employee's userId, so
                    // the meeting lookup by userId still works. First cannot fail here, because
                    // the employee names come from this same list.
                    var singleEmpDate = esslTimesheetData.Where(x => x.logDate.Day == day && x.employeeName == emp).FirstOrDefault() ?? new tranEsslTimesheetData { userId = esslTimesheetData.First(x => x.employeeName == emp).userId };
                    // No manual-adjust values are read here; the raw device and timesheet times
                    // are parsed, and a failed parse leaves zero.
                    TimeSpan.TryParseExact(singleEmpDate.esslFromTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out TimeSpan esslFromTime);
                    TimeSpan.TryParseExact(singleEmpDate.esslToTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out TimeSpan esslToTime);
                    TimeSpan.TryParseExact(singleEmpDate.esslTotalTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out TimeSpan esslTotalTime);
                    TimeSpan.TryParseExact(singleEmpDate.tsTotalTime.ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out TimeSpan timesheetTime);

                    var leaveFound = leaveData.Where(x => x.employeeName == emp && (currentDate >= x.fromDate && currentDate <= x.toDate)).FirstOrDefault();
                    TranMeetings meetingFound = null;
                    // Meetings are matched by userId and an inclusive date range, while leave is
                    // matched by employee name.
                    meetingFound = meetingDate.Where(x => x.userId == singleEmpDate.userId && (currentDate >= x.fromDate && currentDate <= x.toDate)).FirstOrDefault();
                    if (holidayData.Where(x => x.holidayDate.ToShortDateString() == currentDate.ToShortDateString() && x.holidayType != "Working Saturday").FirstOrDefault() != null)
                    {
                        mainStyle.Add("background-color:lightGreen;");
                        isHoliday = true;
                    }
                    // Sundays, and Saturdays whose day number differs from secondSaturday.Day,
                    // count as non-working days. On a day that is also a holiday, yellow is added
                    // after green, so yellow wins in the inline style.
                    if (currentDate.DayOfWeek == DayOfWeek.Sunday || (currentDate.DayOfWeek == DayOfWeek.Saturday && currentDate.Day != secondSaturday.Day))
                    {
                        mainStyle.Add("background-color:yellow;");
                        isWeekDay = true;
                    }
                    // Punch times, timesheet time and deduction figures are added only for dates
                    // up to now. Future cells can still get the leave label and meeting marker
                    // below.
                    if (currentDate <= DateTime.Now)
                    {
                        displayText.Add(DailyInOutStyling(currentDate, esslFromTime, esslToTime, esslTotalTime, isWeekDay, isHoliday, leaveFound, singleEmpDate.isEsslDeductionApplicable, singleEmpDate.esslEarlyGoiningDeduction, singleEmpDate.esslLateMarkDeduction, singleEmpDate.esslTotalHoursNotCompleted));
                        displayText.Add(timesheetData(timesheetTime, isWeekDay, isHoliday, leaveFound));
                        // Each positive deduction gets its own colour: magenta for timesheet,
                        // orange for late mark, green for early going, dark blue for total hours
                        // not completed.
                        if (singleEmpDate.tsLeaveDeduction > 0)
                        {
                            displayText.Add(string.Format("<div style='color:Magenta;font-weight:bold;'>{0}</div>", singleEmpDate != null ? singleEmpDate.tsLeaveDeduction.ToString() : ""));
                        }
                        if (singleEmpDate.esslLateMarkDeduction > 0)
                        {
                            displayText.Add(string.Format("<div style='color:orange;font-weight:bold;'>{0}</div>", singleEmpDate != null ? singleEmpDate.esslLateMarkDeduction.ToString() : ""));
                        }
                        if (singleEmpDate.esslEarlyGoiningDeduction > 0)
                        {
                            displayText.Add(string.Format("<div style='color:Green;font-weight:bold;'>{0}</div>", singleEmpDate != null ? singleEmpDate.esslEarlyGoiningDeduction.ToString() : ""));
                        }
                        if (singleEmpDate.esslTotalHoursNotCompleted > 0)
                        {
                            displayText.Add(string.Format("<div style='color:DarkBlue;font-weight:bold;'>{0}</div>", singleEmpDate != null ? singleEmpDate.esslTotalHoursNotCompleted.ToString() : ""));
                        }
                    }
                    // A leave label gets the "H-" prefix on the first day of a range whose
                    // fromDayType is "Half", or on the last day when toDayType is "Half". Example:
                    // a leave from day 4 (Half) to day 6 shows "H-" plus the type on day 4 and the
                    // plain type on days 5 and 6.
                    var leaveFirst = leaveFound != null ? (leaveFound.fromDayType == "Half" && leaveFound.fromDate.ToShortDateString() == currentDate.ToShortDateString() ? "H-" : leaveFound.toDayType == "Half" && leaveFound.toDate.ToShortDateString() == currentDate.ToShortDateString() ? "H-" : "") + leaveFound.leaveType : "";
                    // Only the exact label "TD" is suppressed; a prefixed "H-TD" is still shown.
                    if (!string.IsNullOrEmpty(leaveFirst) && leaveFirst != "TD")
                    {
                        displayText.Add(string.Format("<div>{0}</div>", leaveFirst));
                    }
                    if (meetingFound != null)
                    {
                        // Any meeting on the day adds the fixed marker "MTL".
                        displayText.Add(string.Format("<div>{0}</div>", meetingFound != null ? "MTL" : ""));
                    }
                    // The styles and texts are joined in the order they were added, so later CSS
                    // declarations override earlier ones.
                    displayObj.style = string.Join("", mainStyle);
                    displayObj.displayText = string.Join("", displayText);
                    displayMuster.Add(displayObj);
                }

                // The blank closing cell keeps the same row shape as the summary cell produced by
                // GetMusterData.
                MusterDisplay emptyRow = new MusterDisplay();
                emptyRow.employeeName = emp;
                emptyRow.singleDate = 0;
                emptyRow.style = "border:1px solid #bcbcbc;text-align:center;font-weight:100;";
                emptyRow.displayText = "";
                displayMuster.Add(emptyRow);
            }

            return displayMuster;

        }
        /// <summary>
        /// Returns the three stacked divs for in, out and total time, or an empty string when
        /// nothing should be shown.
        /// </summary>
        private string DailyInOutStyling(DateTime logDate, TimeSpan esslFromTime, TimeSpan esslToTime, TimeSpan esslTotal
            , bool isWeekDay, bool isHoliday, tranLeaveApplication leaveFound, bool isEsslDeductionApplicable, decimal esslEarlyGoiningDeduction, decimal esslLateMarkDeduction, decimal esslTotalHoursNotCompleted)
        {
            string inoutColorRed = "";
            bool currentDateAll = false;

            // When a deduction applies and no total time was recorded, all three divs are shown in
            // red.
            if (isEsslDeductionApplicable && esslTotal == zeroTimesspan)
            {
                inoutColorRed = "style='color:red;'";
            }
            // On weekend days or holidays with no out-time, nothing is shown.
            if ((isWeekDay || isHoliday) && esslToTime == zeroTimesspan)
            {
                currentDateAll = true;
            }
            // On leave days with no out-time, nothing is shown either. A recorded out-time still
            // displays the punches.
            if (leaveFound != null && esslToTime == zeroTimesspan)
            {
                currentDateAll = true;
            }

            if (currentDateAll)
            {
                return "";
            }
            return string.Format("<div " + inoutColorRed + ">{0}</div><div " + inoutColorRed + ">{1}</div><div " + inoutColorRed + ">{2}</div>", esslFromTime.ToString(@"hh\:mm"), esslToTime.ToString(@"hh\:mm"), esslTotal.ToString(@"hh\:mm"));
        }
        /// <summary>
        /// Returns the timesheet time as a div, or an empty string when the day should stay blank.
        /// </summary>
        private string timesheetData(TimeSpan tsTime, bool isWeekDay, bool isHoliday, tranLeaveApplication leaveFound)
        {
            // Zero time on a leave that is not a timesheet deduction shows nothing.
            if (leaveFound != null && leaveFound.leaveTypeId != (int)leaveType.TimesheetDeduction && tsTime == zeroTimesspan)
            {
                return "";
            }
            // Working days always show the time, so a weekday with no entry shows 00:00. Weekend
            // days and holidays show it only when it is above zero.
            if ((!isWeekDay && !isHoliday) || ((isWeekDay || isHoliday) && tsTime > zeroTimesspan))
            {
                return string.Format("<div>{0}</div>", tsTime.ToString(@"hh\:mm"));
            }
            return "";
        }
        internal List<tranEsslTimesheetData> getEsslTimesheetDataForMuster(int month, int year)
        {
            SqlParameter[] param = new SqlParameter[] {
                 new SqlParameter("@month", month),
                 new SqlParameter("@year", year),
                 new SqlParameter("@createdBy",_tokenData==null ? 0 : _tokenData.userId > 0 ? _tokenData.userId : 0),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getMusterData", param);
            List<tranEsslTimesheetData> list = DataReaderMapToList<tranEsslTimesheetData>(result);
            result.Close();
            // Overwrites the shared result with this procedure's status and messages.
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
            return list;
        }

        /// <summary>
        /// Loads the leave applications that the muster needs for the month.
        /// </summary>
        internal List<tranLeaveApplication> getLeaveApplicationForMuster(int month, int year)
        {
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@month", month),
                 new SqlParameter("@year", year),
                 new SqlParameter("@createdBy",SqlDbType.BigInt),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getMusterLeaveApplicationData", param);
            List<tranLeaveApplication> list = DataReaderMapToList<tranLeaveApplication>(result);
            result.Close();
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);
            return list;
        }
        #endregion :::

        /// <summary>
        /// Runs the status update without reading rows. Its only effect on this object is copying
        /// the procedure outputs into responseErrorDetails for SaveLeaveApplicationStatus to check.
        /// </summary>
        private void changeLeaveStatus(int applicationId, string status, long userId, long createdBy)
        {
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@leaveapplicationId", applicationId),
                new SqlParameter("@status", status),
                new SqlParameter("@userId", userId),
                 new SqlParameter("@createdBy",createdBy),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            SqlHelper.ExecuteNonQuery(GetConectionString(), CommandType.StoredProcedure, "usp_updateLeaveApplicationStatus", param);
            responseErrorDetails = new DALCommon().SetOutPutVariables(param, responseErrorDetails);

        }

        /// <summary>
        /// Runs whichever procedure name the caller passes, with date and id filters, and returns
        /// the table at tableIndex. A tableIndex at or beyond the number of returned tables throws.
        /// There is no try, and the output values are not read back.
        /// </summary>
        public DataTable GetLeaveReportsData(DateTime? fromDate, DateTime? toDate, string spName, int tableIndex = 0, string ids = "")
        {
            SqlParameter[] param = new SqlParameter[] {
                 new SqlParameter("@fromDate", fromDate),
                 new SqlParameter("@toDate", toDate),
                 new SqlParameter("@userIds", ids),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            DataSet result = SqlHelper.ExecuteDataset(GetConectionString(), CommandType.StoredProcedure, spName, param);
            return result.Tables[tableIndex];
        }
        /// <summary>
        /// Returns the meetings that usp_getMeetingFromToList lists for the whole calendar month.
        /// It reads no token, which is why a null-token instance can call it.
        /// </summary>
        public List<TranMeetings> GetMeetingMonthWise(int month, int year)
        {
            DateTime fromDate = new DateTime(year, month, 1);
            // The last day comes from DateTime.DaysInMonth. For example, month 2 of a leap year
            // ends on day 29, and month 4 ends on day 30.
            DateTime toDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            SqlParameter[] param = new SqlParameter[] { new SqlParameter("@fromDate", fromDate),
                 new SqlParameter("@toDate", toDate),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getMeetingFromToList", param);
            List<TranMeetings> list = DataReaderMapToList<TranMeetings>(result);
            result.Close();
            return list;

        }


        /// <summary>
        /// Sends fixed filters, direction "IN" and timing type "lateMark", and returns the mapped
        /// rows without reading the output values.
        /// </summary>
        public List<tranUserLateMarkTimings> GetLateMarkTimingDeductions()
        {
            SqlParameter[] param = new SqlParameter[] {
                 new SqlParameter("@direcation", "IN"),
                 new SqlParameter("@timingType", "lateMark"),
                 new SqlParameter("@statusCode", responseErrorDetails.statusCode){ Direction = ParameterDirection.Output, Size = 50},
                 new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){ Direction = ParameterDirection.Output, Size = int.MaxValue},
                 new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){ Direction = ParameterDirection.Output, Size =  int.MaxValue}
                };
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getLateMarkTimeDeductions", param);
            List<tranUserLateMarkTimings> list = DataReaderMapToList<tranUserLateMarkTimings>(result);
            result.Close();
            return list;
        }
        public List<tranUserLateMarkTimings> GetDesignationWiseLateMarkTimingDeductions()
        {

            // Called without parameters, so no status or message comes back into
            // responseErrorDetails.
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_GetDesignatinoWiseLateMarkDeduction");
            List<tranUserLateMarkTimings> list = DataReaderMapToList<tranUserLateMarkTimings>(result);
            result.Close();
            return list;
        }
        public List<UserDesignationHistory> GetDesignationHistory()
        {

            // Inline query. A null ToDate becomes today's date cast to a date, so an open-ended
            // designation runs to today. Rows are grouped by user, with the newest FromDate first.
            SqlDataReader result = SqlHelper.ExecuteReader(GetConectionString(), CommandType.Text, "select UserId, UserDesignation, FromDate, CAST(ISNULL(ToDate, GETDATE()) AS DATE) AS ToDate from dbo.tblUserDesignationHistory ORDER BY UserId,FromDate DESC");
            List<UserDesignationHistory> list = DataReaderMapToList<UserDesignationHistory>(result);
            result.Close();
            return list;
        }
    }
}
