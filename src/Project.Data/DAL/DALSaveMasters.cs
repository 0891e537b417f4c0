/*
 * Saves master records (invoice types, email accounts, users, leave types, holidays, clients,
 * partners, currencies and input formats), each through its own stored procedure called via
 * SqlHelper. Every save method takes the same path. It builds input parameters from the model plus
 * the caller's user id and adds three output parameters for status, error and display text. It
 * then runs the procedure as a reader, maps the rows, closes the reader and copies the output
 * parameters into the shared ResponseErrorDetails. A unique-key violation that a method knows by
 * constraint name becomes an "already exists" response, and any other exception goes through
 * ReturnResponse.
 */
using Microsoft.ApplicationBlocks.Data;
using Project.Data;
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
    /// Gets GetConectionString, DataReaderMapToList and _saveSuccess from DALCommon. One instance
    /// holds one caller's token and one response object, which every save method reads and
    /// overwrites.
    /// </summary>
    public class DALSaveMasters : DALCommon
    {
        /// <summary>
        /// Shared response object for all save methods. It is never reset between calls, so a later
        /// call on the same instance starts from whatever state an earlier call, including a catch
        /// branch, left in it.
        /// </summary>
        ResponseErrorDetails responseErrorDetails;
        tokenDetails _tokenData;
        /// <summary>
        /// The token must be non-null because every save method reads _tokenData.userId while
        /// building parameters. A null token raises an exception inside the try, which the generic
        /// ReturnResponse branch handles.
        /// </summary>
        public DALSaveMasters(tokenDetails token)
        {
            _tokenData = token;
            responseErrorDetails = new ResponseErrorDetails();

        }
        #region MASTERS
        /// <summary>
        /// Passes id, names and typeFor to usp_saveInvoiceTypes. A violation of
        /// uc_MSTInvoiceTypes_InvoiceTypes comes back as a handled "exists error" instead of the
        /// raw SQL message.
        /// </summary>
        public ResponseErrorDetails SaveInvoiceType(MSTInvoiceType invoiceType)
        {
            try
            {
                // The last three parameters are outputs the procedure fills in. statusCode gets a
                // size of 50, and the two message parameters get Int32.MaxValue so their text is
                // not cut off when it is read back.
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",invoiceType.id),
                    new SqlParameter("@names", invoiceType.names),
                    new SqlParameter("@typeFor", invoiceType.typeFor),

                     new SqlParameter("@createdBy",_tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}


                };

                // The reader holds the connection open until it is closed. The result set is only
                // used for its id column, read below.
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveInvoiceTypes", sqlParameters);
                // Rows are mapped only so the first row's id can be tested. The list itself is not
                // returned to the caller.
                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                // Closing the reader must come before reading outputs: ADO.NET fills output
                // parameter values only once the data reader is closed. If these two steps were
                // swapped, statusCode, errorMsg and displayMsg would come back empty.
                rdr.Close();
                // Copies the output parameter values into the response, and the returned object
                // replaces the shared field.
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters,responseErrorDetails);
            
                // Success is judged from the result set, not the status output. If the first row
                // has id 12, displayMsg becomes _saveSuccess; with no rows, or a first id of 0,
                // the procedure's own displayMsg is kept. The Count test runs first, so
                // FirstOrDefault is reached only on a non-empty list.
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                // On every path that reaches this line, responseContent becomes the JSON text
                // {"status":false}, whatever the display message turned out to be.
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // Duplicates are detected by matching the constraint name inside the SQL Server
                // error text. If the constraint were renamed in the database, duplicates would
                // fall to the generic branch instead. Status 200 with "exists error" marks this as
                // an expected validation result.
                if(ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTInvoiceTypes_InvoiceTypes'")){
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                         responseErrorDetails.displayMsg = "Invoice Type already exists, please try with other Invoice Type";
                      
                    
                }else{
                     // Any other exception, such as a connection failure or a null token, is
                     // turned into a response by ReturnResponse using the raw exception message.
                     responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
              
            }
            return responseErrorDetails;
        }


        /// <summary>
        /// Saves a mail account record through usp_saveEmailAccount, passing host, port, SSL flag
        /// and the active and default flags as given. A violation of uc_MSTEmailAccounts_emailId is
        /// reported as an existing email id.
        /// </summary>
        public ResponseErrorDetails SaveEmailAccounts(MSTEmailAccount emailAccount)
        {
            try
            {
                // Parameter names such as @eableSSL are bound exactly as written and must match
                // the procedure. Port and flag values go through with no check in this method.
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",emailAccount.id),
                    new SqlParameter("@emailId", emailAccount.emailId),
                    new SqlParameter("@passwords", emailAccount.passwords),
                    new SqlParameter("@host", emailAccount.host),
                    new SqlParameter("@sendingPort", emailAccount.sendingPort),
                    new SqlParameter("@eableSSL", emailAccount.eableSSL),
                    new SqlParameter("@isActive", emailAccount.isActive),
                    new SqlParameter("@isDefault", emailAccount.isDefault),

                     new SqlParameter("@createdBy",_tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}


                };

                // The result rows are mapped with the invoice-type model. Only the id column of
                // the first row is read, which is the same success test the other methods use.
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveEmailAccount", sqlParameters);
                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // Only the email-id constraint is recognised here. Any other unique violation
                // falls to ReturnResponse with the raw message.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTEmailAccounts_emailId'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                         responseErrorDetails.displayMsg = "Email Id already exists, please try with other Email Id";
                      
                    
                }else{
                     responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
               
            }
            return responseErrorDetails;
        }
        /// <summary>
        /// Saves a user with profile, login, leave-approver and timesheet settings through
        /// usp_saveUser. The resign date is brought into a storable range first so that binding
        /// does not fail on an unset date.
        /// </summary>
        public ResponseErrorDetails SaveUser(User user)

        {
            try
            {


                // A DateTime bound through SqlParameter is inferred as SQL datetime, which accepts
                // only 1753-01-01 through 9999-12-31. Any value outside that window is replaced
                // before the parameters are built.
                if (user.resignDate < new DateTime(1753, 1, 1) || user.resignDate > new DateTime(9999, 12, 31))
                {
                    // Example: a user with no resign date arrives as DateTime's default
                    // 0001-01-01, which is below 1753, so it is saved as 1900-01-01.
                    user.resignDate = new DateTime(1900, 1, 1);
                }
               
                // The whole user record is bound in one call, including the password field as
                // received. @createdBy is the token's user, not user.userId.
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@userId",user.userId),
                    new SqlParameter("@emailId", user.emailId),
                    new SqlParameter("@fullName", user.fullName),
                    new SqlParameter("@gender", user.gender),
                    new SqlParameter("@loginActive", user.loginActive),
                    new SqlParameter("@mobileno", user.mobileno),
                    new SqlParameter("@passwords", user.passwords),
                    new SqlParameter("@roleId", user.roleId),
                    new SqlParameter("@username", user.username),
                    new SqlParameter("@loginDetailsAdded", user.loginDetailsAdded),
                    new SqlParameter("@additionalLeaveApprover", user.additionalLeaveApprover),
                    new SqlParameter("@userDesignation", user.userDesignation),
                    new SqlParameter("@isTimesheetApplicable", user.isTimesheetApplicable),
                    new SqlParameter("@intimationPartner", user.intimationPartner),
                    new SqlParameter("@joiningDate", user.joiningDate),
                    new SqlParameter("@teamType", user.teamType),
                    new SqlParameter("@isEsslDeductionApplicable", user.isEsslDeductionApplicable),
                    new SqlParameter("@resignDate", user.resignDate),
                    new SqlParameter("@dobDate", user.dobDate),
                    new SqlParameter("@createdBy",_tokenData.userId),
                   new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}

                };
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveUser", sqlParameters);

                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // Two constraints are recognised: uc_emailId gives the email message, and
                // uc_MSTClient_ClientName gives the client-name message. Anything else goes to
                // ReturnResponse.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_emailId'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                         responseErrorDetails.displayMsg = "Email Id already exists";
                      
                    
                  
                }
                else if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTClient_ClientName'"))
                {
                    // Uses the same status, error text and display message as the client save
                    // method, so a client-name clash looks the same to callers whichever method
                    // raised it.
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Client Name already exists, please try with other Client Name";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
              
            }
            return responseErrorDetails;
        }
        #region Masters1
     
        /// <summary>
        /// Saves a leave type (names and code) through usp_saveLeaveType. A violation of
        /// uc_MSTLeaveType_LeaveType is reported as an existing leave type.
        /// </summary>
        public ResponseErrorDetails SaveLeaveType(MSTLeaveType leaveType)
        {
            try
            {
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",leaveType.id),
                    new SqlParameter("@names", leaveType.names),
                    new SqlParameter("@code", leaveType.code),
                     new SqlParameter("@createdBy",_tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}
                };

                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveLeaveType", sqlParameters);

                // Rows are mapped with MSTLeaveType here, but still only the first row's id is
                // used for the success test.
                List<MSTLeaveType> Logdetails = DataReaderMapToList<MSTLeaveType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTLeaveType_LeaveType'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                         responseErrorDetails.displayMsg = "Leave Type already exists, please try with other leave type";
                      
                    
                }else{
                     responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
              
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Saves a holiday with its date, financial year and type through usp_saveHoliday. There is
        /// no duplicate-key branch, so every exception goes through ReturnResponse.
        /// </summary>
        public ResponseErrorDetails SaveHoliday(MSTHoliday holiday)
        {
            try
            {
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",holiday.id),
                    new SqlParameter("@names", holiday.names),
                    new SqlParameter("@holidayDate", holiday.holidayDate),
                    new SqlParameter("@finYear", holiday.finYear),
                    new SqlParameter("@holidayType", holiday.holidayType),
                     new SqlParameter("@createdBy",_tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}
                };

                // As in the other methods, the output values are read only after the reader is
                // closed two lines below.
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveHoliday", sqlParameters);

                List<MSTLeaveType> Logdetails = DataReaderMapToList<MSTLeaveType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                // The success text is applied only when the procedure left displayMsg empty, so a
                // message the procedure set is shown as it is. Example: an empty displayMsg with
                // first id 5 gives _saveSuccess, while a non-empty displayMsg is kept even if a
                // row with id 5 came back.
                if (string.IsNullOrEmpty(responseErrorDetails.displayMsg))
                {
                    responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                }
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // Every failure, including constraint violations, returns the raw exception
                // message through ReturnResponse.
                responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);
            }
            return responseErrorDetails;
        }   
        /// <summary>
        /// Saves a client with address, email ids and giftCityAddress through usp_saveClient. A
        /// violation of uc_MSTClient_ClientName is reported as an existing client name.
        /// </summary>
        public ResponseErrorDetails SaveClientMaster(MSTClient client)
        {
            try
            {
                // @addressss is bound from client.addresss. Parameter names must match the
                // procedure exactly, so neither spelling can change on its own.
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",client.id),
                    new SqlParameter("@names", client.names),
                    new SqlParameter("@addressss", client.addresss),
                    new SqlParameter("@emailIds", client.emailIds),
                    new SqlParameter("@giftCityAddress", client.giftCityAddress),
                    new SqlParameter("@createdBy",_tokenData.userId),
                   new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}

                };
                // Same flow as the other save methods: only the first returned row's id decides
                // whether the success message replaces the procedure's displayMsg.
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveClient", sqlParameters);

                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTClient_ClientName'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Client Name already exists, please try with other Client Name";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }

            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Saves a partner with designation, email ids, code and display-designation fields through
        /// usp_savePartners. Two unique constraints are recognised, each with its own message.
        /// </summary>
        public ResponseErrorDetails SavePartners(MSTPartner partner)
        {
            try
            {
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",partner.id),
                    new SqlParameter("@names", partner.names),
                    new SqlParameter("@designation", partner.designation),
                    new SqlParameter("@emailIds", partner.emailIds),
                    new SqlParameter("@code", partner.code),
                    new SqlParameter("@displayDesignation", partner.displayDesignation),
                    new SqlParameter("@displayDesignationPrefix", partner.displayDesignationPrefix),
                      new SqlParameter("@createdBy",_tokenData.userId),
                    new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}
                };

                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_savePartners", sqlParameters);

                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // The constraint checks run in order, so the partner-name message is tested before
                // the prefix message.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTPartners_PartnerNames'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Name already exists, please try with other Name";
                }
                else if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTPartners_PartnerPrefix'"))
                {
                    // A clash on uc_MSTPartners_PartnerPrefix gets the same status 200 and "exists
                    // error" as the name clash, differing only in displayMsg.
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Partner prefix already exists, please try with other Partner prefix";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }

            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Saves a currency through usp_saveCurrency. Code and name each have their own unique
        /// constraint, and each maps to its own message.
        /// </summary>
        public ResponseErrorDetails SaveCurrency(MSTCurrency currency)
        {
            try
            {
                // The symbol is sent as @sysmbol, the name bound for the procedure. Renaming only
                // one side would make the procedure call fail.
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",currency.id),
                    new SqlParameter("@names", currency.names),
                    new SqlParameter("@code", currency.code),
                    new SqlParameter("@sysmbol", currency.symbol),
                     new SqlParameter("@createdBy",_tokenData.userId),
                   new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}
                };

                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveCurrency", sqlParameters);

                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTCurrency_CurrencyCode'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Currency Code already exists, please try with other Currency Code";
                }
                else if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTCurrency_CurrencyName'"))
                {
                    // The name clash is tested after the code clash, so a code violation is
                    // reported first when the message matches.
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                    responseErrorDetails.displayMsg = "Name already exists, please try with other Name";
                }
                else
                {
                    responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
              
            }
            return responseErrorDetails;
        }

        /// <summary>
        /// Saves an input format (names and text input) through usp_saveInputFormat. A violation of
        /// uc_MSTInputFormat_InvoiceTypes is reported as an existing input format.
        /// </summary>
        public ResponseErrorDetails SaveFormatInput(MSTInputFormat inFormat)
        {
            try
            {
                SqlParameter[] sqlParameters = {
                    new SqlParameter("@id",inFormat.id),
                    new SqlParameter("@names", inFormat.names),
                    new SqlParameter("@textInput", inFormat.textInput),
                      new SqlParameter("@createdBy",_tokenData.userId),

                   new SqlParameter("@statusCode",responseErrorDetails.statusCode){ Direction= ParameterDirection.Output,Size=50},
                    new SqlParameter("@errorMsg",responseErrorDetails._errorMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue},
                    new SqlParameter("@displayMsg",responseErrorDetails.displayMsg){ Direction= ParameterDirection.Output,Size=Int32.MaxValue}
                };
                var rdr = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveInputFormat", sqlParameters);

                List<MSTInvoiceType> Logdetails = DataReaderMapToList<MSTInvoiceType>(rdr);
                rdr.Close();
                responseErrorDetails = new DALCommon().SetOutPutVariables(sqlParameters, responseErrorDetails);
                responseErrorDetails.displayMsg = Logdetails.Count > 0 && Logdetails.FirstOrDefault().id > 0 ? _saveSuccess : responseErrorDetails.displayMsg;
                responseErrorDetails.responseContent = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = false });
            }
            catch (Exception ex)
            {
                // As elsewhere, the constraint is matched by its name in the error text, and every
                // other failure falls through to ReturnResponse.
                if (ex.Message.Contains("Violation of UNIQUE KEY constraint 'uc_MSTInputFormat_InvoiceTypes'"))
                {
                    responseErrorDetails.statusCode = 200;
                    responseErrorDetails.errorMsg = "exists error";
                         responseErrorDetails.displayMsg = "Input Format already exists, please try with other Input Format";
                      
                    
                }else{
                     responseErrorDetails = responseErrorDetails.ReturnResponse(ex.Message);

                }
              
            }
            return responseErrorDetails;
        }
        #endregion MASTERS
        #endregion MASTERS
    }
}
