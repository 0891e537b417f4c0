/*
 * Provides the timesheet and attendance data operations: importing timesheets, saving and reading
 * manual attendance adjustments, and computing monthly timesheet deductions. The four save and get
 * methods follow one pattern. They build SqlParameters with the token's userId as @createdBy, run
 * a stored procedure, map the returned rows, close the reader, and copy the statusCode, errorMsg
 * and displayMsg output parameters into the shared responseErrorDetails field. That field is then
 * returned, and any exception is turned into an error response by ReturnResponse.
 * CalculateTimesheetDeductions loads attendance, leave and holiday data through other DAL classes,
 * works out deductions in memory and writes them back as one JSON batch.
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
    public class DALHandShake : DALCommon
    {
        /// <summary>
        /// The single result object for this instance. Each method overwrites it with
        /// SetOutPutVariables or ReturnResponse, so consecutive calls on one instance replace each
        /// other's results.
        /// </summary>
        ResponseErrorDetails responseErrorDetails;
        tokenDetails _tokenData;

        public DALHandShake(tokenDetails token)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();
        }

        public ResponseErrorDetails SaveTimesheetImport(List<tsImport> tsJson)
        {
            try
            {
                // The whole list goes to the procedure as one JSON string in @data, so the
                // procedure receives every imported row in a single call.
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@data",JsonConvert.SerializeObject(tsJson)),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_importTimesheetData", sqlParam);
                List<MSTInvoiceType> lstErrors = DataReaderMapToList<MSTInvoiceType>(dr);
                // The reader must be closed before SetOutPutVariables runs, because ADO.NET fills
                // output parameter values only once the data reader is closed.
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // Success is decided from the first returned row. If there is at least one row and
                // its id is above 0, displayMsg becomes _saveSuccess. An empty result or an id of
                // 0 keeps the procedure's own displayMsg.
                responseErrorDetails.displayMsg = lstErrors.Count > 0 && lstErrors.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { EmailSend = false });

                string dateVal = Convert.ToDateTime(tsJson.FirstOrDefault().logDate).Month.ToString();
                string yearVal = Convert.ToDateTime(tsJson.FirstOrDefault().logDate).Year.ToString();
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        public ResponseErrorDetails SaveManageAttendance(tranEsslTimesheetData tsJson)
        {
            try
            {
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@logDate",tsJson.logDate),
                       new SqlParameter("@userId",tsJson.userId),
                       new SqlParameter("@esslManualFromTime",tsJson.esslManualFromTime),
                       new SqlParameter("@esslManualToTime",tsJson.esslManualToTime),
                       new SqlParameter("@esslManualTotalTime",tsJson.esslManualTotalTime),
                       new SqlParameter("@esslManualAdjustReason",tsJson.esslManualAdjustReason),
                       new SqlParameter("@tsManulTime",tsJson.tsManulTime),
                       new SqlParameter("@tsManualAdjustReason",tsJson.tsManualAdjustReason),
                       new SqlParameter("@esslManulAdjust",tsJson.esslManulAdjust),
                       new SqlParameter("@tsManualAdjust",tsJson.tsManualAdjust),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveManualAdjustAttendance", sqlParam);
                List<tranEsslTimesheetData> data = DataReaderMapToList<tranEsslTimesheetData>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // As in the import, only the first returned row's esslId is checked. A positive
                // esslId gives _saveSuccess, while zero rows keep the procedure's message.
                responseErrorDetails.displayMsg = data.Count > 0 && data.FirstOrDefault().esslId > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { EmailSend = false });
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        public ResponseErrorDetails GetManageAttendance(tranEsslTimesheetData tsJson)
        {
            try
            {
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@logDate",tsJson.logDate),
                       new SqlParameter("@userId",tsJson.userId),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getManualAdjustAttendance", sqlParam);
                List<tranEsslTimesheetData> lstErrors = DataReaderMapToList<tranEsslTimesheetData>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // Exactly one row is treated as the answer. Zero rows or several rows both give an
                // empty tranEsslTimesheetData, so the caller always receives a single JSON object.
                tranEsslTimesheetData loginUserDetails = lstErrors.Count() == 1 ? lstErrors.FirstOrDefault() : new tranEsslTimesheetData();
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(loginUserDetails);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        public ResponseErrorDetails GetManageAttendanceList(tranEsslTimesheetData tsJson)
        {
            try
            {
                SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@Year",tsJson.Year),
                       new SqlParameter("@month",tsJson.month),
                       new SqlParameter("@userId",tsJson.userId),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
                SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getManualAdjustAttendanceList", sqlParam);
                List < tranEsslTimesheetData > lstErrors = DataReaderMapToList<tranEsslTimesheetData>(dr);
                dr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
                // The full list is serialized unchanged, so a month with no rows gives "[]".
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(lstErrors);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Sets tsLeaveDeduction on each attendance row for the given month and year, then sends
        /// every row's esslId and deduction to usp_updateTimesheetDeduction. The result is left in
        /// responseErrorDetails rather than returned.
        /// </summary>
        public void CalculateTimesheetDeductions(int month, int year)
        {
            List<tranEsslTimesheetData> eSsl = new DALManageLeave(_tokenData)
                .getEsslTimesheetDataForMuster(month, year);

            List<tranLeaveApplication> leaves = new DALManageLeave(_tokenData)
                .getLeaveApplicationForMuster(month, year);

            List<MSTHoliday> holidayList = new DALGetMasters(_tokenData)
                .GetHolidayByMonthYear(month, year);

            // These counters track a streak of short working days for one employee. They are reset
            // whenever employeeName changes, so each employee's rows must come in one contiguous
            // block for the streak to stay per employee.
            string employeeNamePrev = "";
            decimal deductionDays = 0;
            int specialCount = 0;

            foreach (tranEsslTimesheetData row in eSsl)
            {
                if (employeeNamePrev != row.employeeName)
                {
                    deductionDays = 0;
                    specialCount = 0;
                    employeeNamePrev = row.employeeName;
                }
                // Days after the current moment are left untouched and do not affect the streak.
                if(row.logDate <= DateTime.Now)
                {
                    // A leave counts for a row when its userId matches and the row's logDate lies
                    // within fromDate to toDate, inclusive at both ends.
                    tranLeaveApplication leave = leaves.Where(x => x.userId == row.userId && (row.logDate >= x.fromDate && row.logDate <= x.toDate))
                       .FirstOrDefault();

                    // Both dates are compared as short date strings in the same culture, so only
                    // the calendar day matters and any time part is ignored.
                    if (holidayList.Where(x => x.holidayDate.ToShortDateString() == row.logDate.ToShortDateString())
                        .FirstOrDefault() == null)
                    {
                        if (leave == null)
                        {
                            // A day with under 5 hours of tsTotalTime is a short day. Holidays and
                            // leave days are skipped entirely, neither adding to nor breaking the
                            // streak.
                            if (row.tsTotalTime < TimeSpan.Parse("05:00"))
                            {
                                // The first three short days in a streak each get 0.25 and raise
                                // specialCount to 3. After that, deductionDays is positive and
                                // specialCount is 3, so every further short day gets 0.33 until a
                                // day of 5 hours or more resets both counters. For example, short
                                // days on Mon to Fri give 0.25, 0.25, 0.25, 0.33, 0.33.
                                if (deductionDays > 0 && specialCount == 3)
                                {
                                    deductionDays = 0.33M;
                                }
                                else
                                {
                                    deductionDays = 0.25M;
                                    specialCount++;
                                }
                                row.tsLeaveDeduction = deductionDays;
                            }
                            else if (row.tsTotalTime >= TimeSpan.Parse("05:00"))
                            {
                                deductionDays = 0;
                                specialCount = 0;
                            }
                        }
                    }
                }
              
            }

            // Every row is sent, including skipped ones, which keep whatever tsLeaveDeduction
            // value they were loaded with.
            var lstTs = eSsl.Select(x => new { x.esslId, x.tsLeaveDeduction }).ToList();

            SqlParameter[] sqlParam =
                    {
                       new SqlParameter("@data",JsonConvert.SerializeObject(lstTs)),
                       new SqlParameter("@createdBy",_tokenData.userId),
                       new SqlParameter("@statusCode",responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                       new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                       new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                    };
            SqlDataReader dr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_updateTimesheetDeduction", sqlParam);
            List<tranEsslTimesheetData> lstErrors = DataReaderMapToList<tranEsslTimesheetData>(dr);
            dr.Close();
            // There is no try/catch here, so a failure in any load or in the update procedure
            // propagates to the caller.
            responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParam, responseErrorDetails);
        }
    }
}
