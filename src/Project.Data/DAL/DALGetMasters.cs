/*
 * Reads, deletes and lists master records through stored procedures, reporting each outcome in a
 * shared ResponseErrorDetails object. Callers pass a tracking id that is turned into JSON text by
 * ToBase64ToString and then read for filter, sort, load-all and delete values. DALGetMaster maps a
 * master name to a model type and lets GetMastersList run usp_getMasters and map the rows.
 * CommonDelete and GetTranOtherMasters build the procedure name from the decoded input. Each call
 * writes the procedure's status outputs into the same responseErrorDetails field, so one instance
 * carries the state of its latest call.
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
using System.Web;
using static Project.Models.Model.mastersShotNames;

namespace Project.Data.DAL
{
    /// <summary>
    /// Data access for master tables, using the connection, row mapping and output-parameter
    /// helpers inherited from DALCommon.
    /// </summary>
    public class DALGetMasters : DALCommon
    {
        /// <summary>
        /// Shared result object; every public method updates or replaces it, and on an exception it
        /// is replaced by ReturnResponse with the exception message.
        /// </summary>
        private ResponseErrorDetails responseErrorDetails;
        tokenDetails _tokenData;
        public DALGetMasters(tokenDetails token)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();
        }

        public ResponseErrorDetails DALGetMaster(string masterName, string trackingId)
        {
            try
            {
                // Matching is by exact, case-sensitive equality with the enum member's name, so a
                // name differing only in case falls through to the final else.
                if (masterName == masteres.currencyMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTCurrency>(masterName, trackingId));
                }
                else if (masterName == masteres.clientMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTClient>(masterName, trackingId));
                }
                else if (masterName == masteres.emailAccMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTEmailAccount>(masterName, trackingId));
                }
                else if (masterName == masteres.invoiceMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTInvoiceType>(masterName, trackingId));
                }
                else if (masterName == masteres.partnerMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTPartner>(masterName, trackingId));
                }
                else if (masterName == masteres.userMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<User>(masterName, trackingId));
                }
                else if (masterName == masteres.formatMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTInputFormat>(masterName, trackingId));
                }
                else if (masterName == masteres.leaveType.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTLeaveType>(masterName, trackingId));
                }
                else if (masterName == masteres.holidayMaster.ToString())
                {
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(GetMastersList<MSTHoliday>(masterName, trackingId));
                }
                else
                {
                    // An unknown master name is not an error: the status stays as it was and the
                    // content becomes {"responseContentt":"No Records Found!!!!!"}.
                    responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { responseContentt = "No Records Found!!!!!" });
                }

            }
            catch (Exception ex)
            {
                // Catches failures from this method's own work, such as serialization; failures
                // inside GetMastersList are handled there and reach this method only as an updated
                // responseErrorDetails.
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }

            return responseErrorDetails;
        }

        /// <summary>
        /// Runs usp_getMasters for one master and maps its rows to TType, whose properties must
        /// match the returned columns for DataReaderMapToList to fill them.
        /// </summary>
        public List<TType> GetMastersList<TType>(string masterName, string trackingId, bool loadAllData = false)
        {
            // Created before the try, so a failure before the mapping step returns an empty list
            // instead of null.
            var responseList = new List<TType>();
            try
            {
                // The tracking id is turned into text and must then be a JSON object; fields it
                // lacks read as null through the dynamic object.
                trackingId = trackingId.ToBase64ToString();
                var dynamic = JsonConvert.DeserializeObject<dynamic>(trackingId);

                // A true argument always wins; only a false argument lets the JSON's loadAllData
                // field decide.
                if (!loadAllData)
                    loadAllData = Convert.ToBoolean(dynamic.loadAllData);

                string whereClause = "";
                // Both the filter and the sort text from the JSON pass through SafeClause for
                // TType before reaching the procedure.
                whereClause = SafeClause<TType>(Convert.ToString(dynamic.whereClause));
                SqlParameter[] parameters = { new SqlParameter("@marterName", masterName),
                                              new SqlParameter("@orderBy", SafeClause<TType>(Convert.ToString(dynamic.orderBy))),
                                              new SqlParameter("@whereClause", string.IsNullOrEmpty(whereClause)?"":whereClause),
                                              new SqlParameter("@loadAllData", loadAllData),
                                              new SqlParameter("@statusCode", responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                                              new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                                              new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                                             };
                var dataReader = SqlHelper.ExecuteReader(GetConectionString(""), CommandType.StoredProcedure,
                     "usp_getMasters", parameters);
                responseList = DataReaderMapToList<TType>(dataReader);
                // The reader must be closed before SetOutPutVariables reads the output parameters,
                // because ADO.NET fills output values only after the reader closes.
                dataReader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(parameters, responseErrorDetails);

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseList;
        }

        public ResponseErrorDetails CommonDelete(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                var dynamic = JsonConvert.DeserializeObject<dynamic>(trackingId);
                string procName = Convert.ToString(dynamic.tranName);
                string masterName = Convert.ToString(dynamic.tranName);
                switch (procName)
                {
                    // Each known tranName maps to usp_deleteMasters with a master name; for
                    // example "clientMaster" gives procName "Masters" and the clientMaster enum
                    // name, while "emailAccountMaster" maps to the emailAccMaster name.
                    case "clientMaster":
                        procName = "Masters";
                        masterName = masteres.clientMaster.ToString();
                        break;
                    case "emailAccountMaster":
                        procName = "Masters";
                        masterName = masteres.emailAccMaster.ToString();
                        break;
                    case "currencyMaster":
                        procName = "Masters";
                        masterName = masteres.currencyMaster.ToString();
                        break;
                    case "formatMaster":
                        procName = "Masters";
                        masterName = masteres.formatMaster.ToString();
                        break;
                    case "invoiceMaster":
                        procName = "Masters";
                        masterName = masteres.invoiceMaster.ToString();
                        break;
                    case "partnerMaster":
                        procName = "Masters";
                        masterName = masteres.partnerMaster.ToString();
                        break;
                    case "userMaster":
                        procName = "Masters";
                        masterName = masteres.userMaster.ToString();
                        break;
                    case "leaveTypeMaster":
                        procName = "Masters";
                        masterName = masteres.leaveType.ToString();
                        break;
                    case "holidayMaster":
                        procName = "Masters";
                        masterName = masteres.holidayMaster.ToString();
                        break;
                    case "leaveApplication":
                        procName = "Masters";
                        masterName = "leaveApplication";
                        break;
                    case "meetingsList":
                        procName = "Masters";
                        masterName = "meetingsList";
                        break;
                    // An unlisted tranName is left unchanged in both variables, so "X" calls
                    // usp_deleteX with @marterName "X".
                    default:
                        break;
                }

                // The id must convert to a 64-bit integer; a missing or non-numeric id throws and
                // goes to the catch.
                SqlParameter[] parameters = {new SqlParameter("@id", Convert.ToInt64(dynamic.id)),
                                              new SqlParameter("@marterName",masterName),
                                              new SqlParameter("@deletedBy",_tokenData.userId),
                                              new SqlParameter("@statusCode", responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                                              new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                                              new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                                             };
                var dataReader = SqlHelper.ExecuteReader(GetConectionString(""), CommandType.StoredProcedure,
                     "usp_delete" + procName, parameters);
                // Opened only to run the procedure; closing it at once makes the output parameters
                // readable on the next line.
                dataReader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(parameters, responseErrorDetails);

                // Set whenever no exception occurs, whatever status code the procedure returned.
                responseErrorDetails.responseContent = JsonConvert.SerializeObject(new { responseContentt = true });

            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// The decoded tracking id is used directly as the procedure suffix, so "Partners" would
        /// run usp_getPartners; rows are mapped to MSTPartner for every procedure.
        /// </summary>
        public ResponseErrorDetails GetTranOtherMasters(string trackingId)
        {
            try
            {
                trackingId = trackingId.ToBase64ToString();
                SqlParameter[] parameters = {
                                              new SqlParameter("@statusCode", responseErrorDetails.statusCode){Direction=ParameterDirection.Output,Size=50},
                                              new SqlParameter("@errorMsg", responseErrorDetails._errorMsg){Direction=ParameterDirection.Output,Size=int.MaxValue},
                                              new SqlParameter("@displayMsg", responseErrorDetails.displayMsg){Direction=ParameterDirection.Output,Size=int.MaxValue}
                                             };
                var dataReader = SqlHelper.ExecuteReader(GetConectionString(""), CommandType.StoredProcedure,
                     "usp_get" + trackingId, parameters);

                List<MSTPartner> _masterResponse = DataReaderMapToList<MSTPartner>(dataReader);
                dataReader.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(parameters, responseErrorDetails);

                responseErrorDetails.responseContent = JsonConvert.SerializeObject(_masterResponse);
            }
            catch (Exception ex)
            {
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Builds the filter for one calendar month in the April-to-March financial year and sends
        /// it through GetMastersList as an encoded tracking id.
        /// </summary>
        internal List<MSTHoliday> GetHolidayByMonthYear(int month, int year)
        {
            // Months 1 to 3 belong to the year that started the previous April: month 2 of 2024
            // gives finYear "2023-24", while month 4 of 2024 gives "2024-25".
            int temYear = month > 3 ? year : year - 1;
            int tempYear2 = month > 3 ? year + 1 : year;
            // The JSON has no loadAllData field, so that flag comes from whatever GetMastersList
            // reads for the missing field; the clause also checks the calendar month and year of
            // holidayDate.
            var whr = "{\"orderBy\":\"holidayDate asc\",\"whereClause\":\"  where finYear='" + temYear.ToString() + "-" + tempYear2.ToString().Substring(2, 2) + "' and datepart(mm,holidayDate)=" + month + " and datepart(year,holidayDate)=" + year + " \"}";
            // Encoded with ToBase64 so that GetMastersList's ToBase64ToString step turns it back
            // into this JSON.
            return GetMastersList<MSTHoliday>(masteres.holidayMaster.ToString(), whr.ToBase64());
        }
    }
}
