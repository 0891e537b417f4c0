/*
 * Sends scheduled emails and computes attendance deductions from ESSL punch data, mostly through
 * stored procedures on the main connection. The installment-reminder run is wrapped in a start
 * stamp and an end stamp. It fetches the due installment rows, groups them per engagement letter
 * into HTML bodies built from a stored template, and attaches the letter's PDF and Word files. It
 * then sends each mail through the default account and records which letters were sent. The ESSL
 * entry points log a cron activity row, import or read punch data, and recompute per-day deduction
 * values, which are written back as one JSON payload. Two further methods email a pending-invoice
 * summary and user login details.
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
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace Project.Data.DAL
{
    /// <summary>
    /// Has no fields. Each method builds its own parameters and helper objects on every call, so
    /// the methods share state only through the database.
    /// </summary>
    public class DALEmailActivity: DALCommon
    {
        /// <summary>
        /// Nothing is fetched or sent unless the start stamp succeeds. After sending, the ids of
        /// the delivered letters go to the database in one update, and then the closing stamp is
        /// written.
        /// </summary>
        public void SendEmailDailyForEL()
        {
            // Continues only when usp_updateEmailActivity reports status 200 for the start stamp.
            if (ActivityStamp(true))
            {
                // Holds one row per due installment, so a letter with several installments appears
                // several times.
                List<ToEmailSendList> emailList = ListOfEmailSendForEL<ToEmailSendList>();
                var clsGetMaster = new DALGetMasters(new tokenDetails());
                // The second argument is a fixed encoded filter string, passed through unchanged.
                // The default account is picked from this list at send time.
                List<MSTEmailAccount> emailAccounts = clsGetMaster.GetMastersList<MSTEmailAccount>(mastersShotNames.masteres.MSTEmailAccount.ToString(), "eyJvcmRlckJ5IjoiZW1haWxJZCBhc2MiLCJ3aGVyZUNsYXVzZSI6IiJ9", false);
                // Only the first returned format is used, as the body template for every letter.
                List<MSTInputFormat> InputFormat = clsGetMaster.GetMastersList<MSTInputFormat>(mastersShotNames.masteres.MSTInputFormats.ToString(), "eyJvcmRlckJ5IjoibmFtZXMgYXNjIiwid2hlcmVDbGF1c2UiOiIgd2hlcmUgbmFtZXMgbGlrZSAnJUVtYWlsLUlucHV0LUZvcm1hdCUnIn0=", false);
                // Gives one entry per distinct elID, each starting with emailSendSuccess false
                // until the send result is stored below.
                List<EmailSendDetials> listFinalSend = getEmailFinalList(InputFormat.FirstOrDefault(), emailList);
                foreach (EmailSendDetials emailDetails in listFinalSend)
                {
                    List<Attachment> allFilesStream = new List<Attachment>();
                    // The letter is looked up by its id passed through ToBase64. The first
                    // returned item is used for both attachments, so the lookup must return at
                    // least one row.
                    List<TranEngagementLetter> currentEL = new DALTransactions(null).elEditObj(emailDetails.elID.ToString().ToBase64());
                    if(!string.IsNullOrEmpty(currentEL.FirstOrDefault().elPDFFileName) && !string.IsNullOrEmpty(currentEL.FirstOrDefault().elPDFFile))
                    {
                        // The stored file carries a prefix that ends in a comma, as a data URI
                        // does. Index 1 after the split is the base64 payload that gets decoded.
                        MemoryStream attachmentStream = new MemoryStream(Convert.FromBase64String(currentEL.FirstOrDefault().elPDFFile.Split(',')[1]));
                        // The attachment wraps the stream. It is disposed together with the
                        // MailMessage at the end of sendEmail's using scope.
                        allFilesStream.Add(new Attachment(attachmentStream, currentEL.FirstOrDefault().elPDFFileName));
                    }
                    if (!string.IsNullOrEmpty(currentEL.FirstOrDefault().elWordFileName) && !string.IsNullOrEmpty(currentEL.FirstOrDefault().elWordFile))
                    {
                        MemoryStream attachmentStream = new MemoryStream(Convert.FromBase64String(currentEL.FirstOrDefault().elWordFile.Split(',')[1]));
                        allFilesStream.Add(new Attachment(attachmentStream, currentEL.FirstOrDefault().elWordFileName));
                    }
                    // Uses the first account flagged isDefault. Storing the result lets the status
                    // update below include only the letters that were delivered.
                    emailDetails.emailSendSuccess = sendEmail(emailAccounts.Where(x => x.isDefault).FirstOrDefault(), emailDetails, allFilesStream);
                }
                // If letters 12 and 15 were sent, "12,15" is passed. If none succeeded, an empty
                // string is passed.
                UpdateEmailSendStatus(string.Join(",", listFinalSend.Where(x => x.emailSendSuccess).Select(x => x.elID).ToArray()));
                // The result of the closing stamp is ignored.
                ActivityStamp(false);
            }
        }

        private bool ActivityStamp(bool isStart)
        {
            ResponseErrorDetails responseError = new ResponseErrorDetails();
            responseError.statusCode = 500;

            try
            {
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@isStart",isStart),
                    new SqlParameter("@tranType","ELInstallmentEmail"),
                    new SqlParameter("@statusCode",responseError.statusCode){Direction=ParameterDirection.Output,Size=50}
                };


                var tmpId = SqlHelper.ExecuteScalar(GetConectionString(), CommandType.StoredProcedure, "usp_updateEmailActivity", parameters);

                // Runs after the procedure has executed, so the output parameter already holds the
                // reported status.
                responseError = new DALCommon().SetOutPutVariables(parameters, responseError);
            }
            catch (Exception ex)
            {
                return false;
            }
            return responseError.statusCode == 200 ? true : false;
        }

        private List<T> ListOfEmailSendForEL<T>()
        {
            List<T> returnList = new List<T>();
            try
            {
                SqlParameter[] objParams = new SqlParameter[]
                {
                     new SqlParameter("@callDate",System.DateTime.Now)
                };
                SqlDataReader objReader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getEmailList", objParams);
                returnList = DataReaderMapToList<T>(objReader);
                objReader.Close();
            }
            catch (Exception ex)
            {
                MessageWriteToFile message = new MessageWriteToFile(ex);
                message.WriteToFile(string.Empty);
            }
            return returnList.ToList();
        }

        /// <summary>
        /// Takes ids as one comma-separated string. Failures are logged and not rethrown, so the
        /// caller still goes on to write the closing stamp.
        /// </summary>
        private void UpdateEmailSendStatus(string ids)
        {
            try
            {
                SqlParameter[] objParams = new SqlParameter[]
                {
                     new SqlParameter("@elIds",ids)
                };
                SqlHelper.ExecuteNonQuery(GetConectionString(), CommandType.StoredProcedure, "usp_updateEmailSendStatus", objParams);
            }
            catch (Exception ex)
            {
                MessageWriteToFile message = new MessageWriteToFile(ex);
                message.WriteToFile(string.Empty);
            }
        }

        /// <summary>
        /// For each letter, fills the template placeholders from the letter's first installment row
        /// and renders all its installments as an HTML table. formatM must be non-null, because its
        /// textInput is read for every letter.
        /// </summary>
        private List<EmailSendDetials> getEmailFinalList(MSTInputFormat formatM, List<ToEmailSendList> emailList)
        {
            // The "@@row" marker is later replaced with the generated rows, and the finished table
            // goes into the @@InstallmentTable placeholder.
            string installMenttable = "<table cellspacing=0 cellpadding=8 border=1>"
                   + "<tbody>"
                   + "<tr>"
                   + "<th>Installment No</th>"
                   + "<th>Amount</th>"
                   + "<th>Date</th>"
                   + "<th>Status</th>"
                   + "<th>Invoice No</th>"
                    + "</tr>"
                    + "@@row"
                    + "</tbody>"
                    + "</table>";
            List<EmailSendDetials> getMyMails = new List<EmailSendDetials>();
            // Distinct keeps first-seen order, so the emails come out in the order the procedure
            // returned the letters.
            foreach (long elId in emailList.Select(x => x.elID).Distinct().ToList())
            {
                // Sorting by orderBy makes the lowest installment supply the letter-level fields
                // below and lists the table rows in installment order.
                List<ToEmailSendList> tmpList = emailList.Where(x => x.elID == elId).OrderBy(x => x.orderBy).ToList();
                ToEmailSendList elData = tmpList.FirstOrDefault();
                StringBuilder finalFormatInput = new StringBuilder(formatM.textInput);
                // StringBuilder.Replace replaces every occurrence and does nothing when a
                // placeholder is absent, so the template may use any subset of the markers.
                finalFormatInput.Replace("@@ELTEXTNO", elData.elTextNo);
                // @@Date takes the date of the first installment in order, not of the latest one.
                finalFormatInput.Replace("@@Date", elData.installMentDate.ToString("dd/MM/yyyy"));
                // @@ReminderDate is always today plus 15 days. A run on the 1st of a month gives
                // the 16th.
                finalFormatInput.Replace("@@ReminderDate", DateTime.Now.AddDays(15).ToString("dd/MM/yyyy"));
                finalFormatInput.Replace("@@CLIENTNAME", elData.clientName);
                finalFormatInput.Replace("@@ELDATE", elData.elDate.ToString("dd/MM/yyyy"));
                var installmentTable = new StringBuilder();
                foreach (ToEmailSendList toEmailSendList in tmpList)
                {
                    installmentTable.Append("<tr>");
                    // orderBy is zero-based, so orderBy 0 prints "1st" and orderBy 2 prints "3rd".
                    installmentTable.Append("<td>" + makeInstallmentNoToText(toEmailSendList.orderBy + 1) + "</td>");
                    installmentTable.Append("<td>" + toEmailSendList.installMentAmt.ToString() + "</td>");
                    installmentTable.Append("<td>" + toEmailSendList.installMentDate.ToString("dd/MM/yyyy") + "</td>");
                    // The last installment in order gets a blank status cell and a note in place
                    // of its status and invoice number. With a single installment, that one row
                    // gets the note.
                    if(tmpList.LastOrDefault() == toEmailSendList)
                    {
                        installmentTable.Append("<td></td>");
                        installmentTable.Append("<td>If Due - Please inform to Billing team via email</td>");
                    }
                    else
                    {
                        installmentTable.Append("<td>" + toEmailSendList.installMentStatus + "</td>");
                        installmentTable.Append("<td>" + toEmailSendList.invoiceTextNo + "</td>");
                    }

                    installmentTable.Append("</tr>");
                }
                
                finalFormatInput.Replace("@@InstallmentTable", installMenttable.Replace("@@row",installmentTable.ToString()));
                // The raw recipient strings are kept here and are only split into addresses in
                // sendEmail.
                getMyMails.Add(new EmailSendDetials()
                {
                    elInstallMentID = elData.elInstallMentID,
                    elID = elData.elID,
                    elTextNo = elData.elTextNo,
                    toIds = elData.toEmailIds,
                    htmlBody = finalFormatInput.ToString(),
                    ccIds = elData.ccMembers,
                    emailSendSuccess = false
                });
            }
            return getMyMails;
        }

        /// <summary>
        /// Turns an installment number into ordinal text. 1 gives "1st", 2 gives "2nd", 3 gives
        /// "3rd", and any number of 4 or more gets "th" appended, so 4 gives "4th". Zero or
        /// negative gives "no Text".
        /// </summary>
        private string makeInstallmentNoToText(int no)
        {
            string strNo = "";
            switch (no)
            {
                case 1:
                    strNo = "1st";
                    break;
                case 2:
                    strNo = "2nd";
                    break;
                case 3:
                    strNo = "3rd";
                    break;
                default:
                    if(no >= 4)
                    {
                        strNo = no.ToString() + "th";
                    }
                    else
                    {
                        strNo = "no Text";
                    }
                    break;
            }
            return strNo;
        }

        /// <summary>
        /// Builds and sends one reminder. It returns true only when Send completes. Any exception
        /// from the account settings, an address, or the SMTP call is logged and yields false, so a
        /// failed letter is simply left out of the status update.
        /// </summary>
        private bool sendEmail(MSTEmailAccount emailAccount, EmailSendDetials emailDetails, List<Attachment> attachment = null)
        {
            try
            {
                using MailMessage mail = new MailMessage();
                using SmtpClient SmtpServer = new SmtpClient(emailAccount.host);
                // sendingPort is stored as text or another type and converted here, so a
                // non-numeric value throws and makes the send fail.
                SmtpServer.Port = Convert.ToInt32(emailAccount.sendingPort);
                SmtpServer.Credentials = new NetworkCredential(emailAccount.emailId, emailAccount.passwords);
                SmtpServer.EnableSsl = emailAccount.eableSSL;

                mail.From = new MailAddress(emailAccount.emailId);
                mail.IsBodyHtml = true;
                //To Emails
                foreach (string toEmail in emailDetails.toIds.Split(';'))
                {
                    if (!string.IsNullOrEmpty(toEmail) && toEmail != "excluded.user@company.example")
                    {
                        // Commas and spaces are stripped from each piece, so " name@host ,"
                        // becomes "name@host" before MailAddressCollection parses it.
                        mail.To.Add(toEmail.Replace(",", "").Replace(";", "").Replace(" ", ""));
                    }
                }
                //CC Emails
                foreach (string ccEmail in emailDetails.ccIds.Split(';'))
                {
                    if (!string.IsNullOrEmpty(ccEmail) && ccEmail != "excluded.user@company.example")
                    {
                        mail.CC.Add(ccEmail.Replace(",", "").Replace(";", "").Replace(" ", ""));
                    }
                }
                // A fixed billing address is copied on every reminder, whatever the CC list holds.
                mail.CC.Add("billing@company.example");
                // The subject is the letter's text number followed by a fixed suffix.
                mail.Subject = emailDetails.elTextNo + " Engagement Installment Reminder";
                mail.Body = emailDetails.htmlBody;
                //Attachments
                if (attachment != null)
                {
                    // Attachments added here are disposed with the mail at the end of the using
                    // scope, so the list must not be reused after this call.
                    foreach (var attch in attachment)
                    {
                        mail.Attachments.Add(attch);
                    }
                }
                SmtpServer.Send(mail);
                return true;
            }
            catch (Exception ex)
            {
                MessageWriteToFile message = new MessageWriteToFile(ex);
                message.WriteToFile(string.Empty);
            }
            return false;
        }

        /// <summary>
        /// Runs one ESSL pass for a month. Writes a cron activity row, runs the leave allocation,
        /// recomputes deductions, then updates the same activity row. Returns the number of rows
        /// sent for update, or -1 when any step throws.
        /// </summary>
        public int esslDataHandShake(string hostName, string logDate)
        {
            int totalRecords = 0;
            // Passes id 0 to start a new activity entry. The id returned is used for the follow-up
            // update on the same row.
            int cronActivityId = manageCronJobActivity(0, false, "Host NAme => " + hostName, "esslHandShake");
            try
            {
                var month = DateTime.Now.Month;
                var year = DateTime.Now.Year;
                // Any value other than "current" must be month and year joined by '_'. For
                // example, "7_" followed by a four-digit year gives month 7 of that year. A
                // malformed value throws and ends as -1.
                if(logDate != "current")
                {
                    month = Convert.ToInt32(logDate.Split('_')[0]);
                    year = Convert.ToInt32(logDate.Split('_')[1]);
                }
                // Runs on every handshake, but passes year labels only in March.
                autoLeaveAllocation();
                totalRecords = CalculateEsslDeductions(month,year);
                // Stores the tracking value and the count on the activity row opened above.
                manageCronJobActivity(cronActivityId, false, string.Format(" trackingID {0}; total Records {1};", logDate, totalRecords), "esslHandShake");
            }
            catch (Exception ex)
            {
                totalRecords = -1;
                // The stack trace is stored on the activity row, and -1 tells the caller the pass
                // failed.
                manageCronJobActivity(cronActivityId, true, ex.StackTrace, "esslHandShake");
            }

            
            return totalRecords;
        }

        /// <summary>
        /// Takes a JSON array of ESSLDataImport rows, stores all of them in one procedure call, and
        /// then recalculates deductions. Failures are recorded on the activity row, and nothing is
        /// returned to the caller.
        /// </summary>
        public void ESSLLocalToServerDAta(string data)
        {
            int cronactivityID = manageCronJobActivity(0, false, "LocalToServer", "esslHandShake");
            try
            {
                var list = JsonConvert.DeserializeObject<List<ESSLDataImport>>(data);

                insertEsslDataToDB(list);
                // Only the month and year of the first record are recalculated. An empty array
                // skips the recalculation but still logs a count of 0.
                if(list.Count() > 0){
                    CalculateEsslDeductions(list.FirstOrDefault().logDate.Month, list.FirstOrDefault().logDate.Year);
                }
                manageCronJobActivity(cronactivityID, false, "total Records " + list.Count().ToString(), "esslHandShake");
            }
            catch (Exception ex)
            {
                manageCronJobActivity(cronactivityID, true, ex.StackTrace, "esslHandShake");
            }
        }

        /// <summary>
        /// Callers pass 0 first and later the id this method returned, so the same activity row can
        /// be completed or marked with an error. If anything in the call throws, the exception is
        /// logged and 0 is returned.
        /// </summary>
        public int manageCronJobActivity(int activityId, bool isError,string error, string activityType)
        {
            try
            {
                SqlParameter[] objParams = new SqlParameter[]
                {
                    new SqlParameter("@id",activityId),
                    new SqlParameter("@activityType",activityType),
                    new SqlParameter("@isErrorOccoured",isError),
                   new SqlParameter("@error",error)
                };
                SqlDataReader objReader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_saveCronJobActivityTime", objParams);
                // The result is mapped onto MSTInvoiceType only to read its id column from the
                // first row.
                List<MSTInvoiceType> list = DataReaderMapToList<MSTInvoiceType>(objReader);
                objReader.Close();
                return list.FirstOrDefault().id;
            }
            catch (Exception ex)
            {
                MessageWriteToFile message = new MessageWriteToFile(ex);
                message.WriteToFile(string.Empty);
            }
            return 0;
        }

        /// <summary>
        /// Returns one row per user per calendar day from a month-specific punch table. The
        /// earliest punch becomes logInDateTime and the latest becomes logOutDateTime.
        /// </summary>
        private List<ESSLDataImport> getEsslData(string logDate)
        {
            // logDate is joined into the table name DeviceLogs_<logDate>, so anything other than
            // digits and underscores returns an empty list without running a query.
            if (string.IsNullOrEmpty(logDate) || !System.Text.RegularExpressions.Regex.IsMatch(logDate, "^[0-9_]+$"))
            {
                return new List<ESSLDataImport>();
            }
            var finalQuey = "select logDate,userid,EmployeeName,min(logDateTime) as logInDateTime,max(logDateTime) as logOutDateTime from (\r\n"
                +"select cast(logdate as date) as logDate,logdate as logDateTime,userid,b.EmployeeName\r\n"
                + "from DeviceLogs_" + logDate + " a\r\nleft join Employees b on a.userid = b.employeeCode\r\n) as esslData\r\n"
                + "group by logDate,userid,EmployeeName";
            // Reads from the separate "conESSL" connection, not the main one.
            SqlDataReader objReader = SqlHelper.ExecuteReader(GetConectionString("conESSL"), CommandType.Text,finalQuey);

            List<ESSLDataImport> list = DataReaderMapToList<ESSLDataImport>(objReader);
            objReader.Close();
            return list;
        }

        /// <summary>
        /// Sends the whole list as one JSON parameter. There is no try block, so errors reach the
        /// caller, which records them on the activity row.
        /// </summary>
        private void insertEsslDataToDB(List<ESSLDataImport> list)
        {
            SqlParameter[] objParams = new SqlParameter[]
                {
                    new SqlParameter("@data",JsonConvert.SerializeObject(list))
                };
                SqlHelper.ExecuteNonQuery(GetConectionString(), CommandType.StoredProcedure, "usp_importEsslData", objParams);

        }

        /// <summary>
        /// Passes financial-year labels only when run in March. Otherwise it passes empty strings.
        /// </summary>
        private void autoLeaveAllocation()
        {
            var execDate = DateTime.Now;
            string lastYear = "";
            string newYear = "";
            if(execDate.Month == 3)
            {
                // For a run in March of year Y, lastYear is "(Y-1)-" followed by the two-digit Y,
                // and newYear is "Y-" followed by the two-digit Y+1. For example, 2029 and 30 give
                // "2029-30".
                lastYear = execDate.AddYears(-1).ToString("yyyy") + "-" + execDate.ToString("yy");
                newYear = execDate.ToString("yyyy") + "-" + execDate.AddYears(1).ToString("yy");
            }
            else
            {
                lastYear = "";
                newYear = "";
            }
            SqlParameter[] objParams = new SqlParameter[]
                {
                    new SqlParameter("@lastYear",lastYear),
                    new SqlParameter("@newYear",newYear)
                };
                SqlHelper.ExecuteNonQuery(GetConectionString(), CommandType.StoredProcedure, "usp_automaticLeaveAllocation", objParams);
        }

        /// <summary>
        /// Recomputes, for every timesheet row of the month, late mark, early going, hours not
        /// completed, missing punches and the timesheet-leave deduction. It then sends all rows as
        /// JSON to usp_updateEsslDeduction and returns the row count. For each row, only the first
        /// matching rule sets a value.
        /// </summary>
        public int CalculateEsslDeductions(int month, int year)
        {
            //get upload data list 
            var listTimeSheetData = new DALManageLeave(null).getEsslTimesheetDataForMuster(month, year);
            // Leaves, holidays, meetings, designation history and the designation-wise late-mark
            // timings are each loaded once for the month and searched in memory for every row.
            var leavelist = new DALManageLeave(null).getLeaveApplicationForMuster(month, year);
            var holidayList = new DALGetMasters(null).GetHolidayByMonthYear(month, year);
            var malingList = new DALManageLeave(null).GetMeetingMonthWise(month, year);
            var designationList = new DALManageLeave(null).GetDesignationHistory();
            var designationLateMarkDeduction = new DALManageLeave(null).GetDesignationWiseLateMarkTimingDeductions();

            //config variables
            TimeSpan outTime = TimeSpan.Parse("08:00");
            // The 08:00 value is used as the minimum total hours for normal staff. The 17:30 value
            // is the earliest logout time that avoids an early-going check.
            TimeSpan inTime = TimeSpan.Parse("17:30");
            // A zero span means no punch. A failed TryParseExact below also leaves zero, so
            // unparseable times count as missing.
            TimeSpan emptySpan = TimeSpan.Parse("0");
            // Defaults to the month's second Saturday. If a "Working Saturday" holiday exists, the
            // first one replaces it. Later checks compare only the day-of-month number.
            DateTime secondWorkingDay = GetSecondSatruday(month, year);
            // Gives the last day of the month. Month 12 becomes 1 January of the next year minus
            // one day, which is 31 December.
            DateTime lowestDate = new DateTime(month >= 12 ? year + 1 : year, month >= 12 ? 1 : month + 1, 1).AddDays(-1);
            if (holidayList.Where(x => x.holidayType == "Working Saturday").ToList().Count() > 0)
            {
                secondWorkingDay = holidayList.Where(x => x.holidayType == "Working Saturday").ToList().FirstOrDefault().holidayDate;
            }
            // If the next day's first punch is at or before 06:00, a missing punch-out is treated
            // as the employee leaving after midnight.
            TimeSpan minimumWorkingTime = TimeSpan.Parse("06:00");
            string preUser = "";
            foreach (var row in listTimeSheetData)
            {
                // The four ESSL values are reset for every row. tsLeaveDeduction is not reset, so
                // rows that skip the leave branch keep the value they were loaded with.
                row.esslLateMarkDeduction = 0;
                row.esslEarlyGoiningDeduction = 0;
                row.esslTotalHoursNotCompleted = 0;
                row.esslInOutMissing = 0;
                var userDesignationWithinDate = row.userDesignation; //for admin team so we can calculate late timings 
                // Rows after the month's last day, or not flagged isEsslDeductionApplicable, keep
                // the zeros set above.
                if (row.logDate <= lowestDate && row.isEsslDeductionApplicable)
                {
                    decimal lateMarkDeductionAmount = 0;
                    var userDesignation = designationList.Where(x => x.UserId == row.userId).ToList();
                    if (userDesignation != null && userDesignation.Count() > 0)
                    {
                        // A history entry whose date range covers the log date replaces the row's
                        // own designation. Without one, row.userDesignation stays.
                        var user = designationList.Where(x => x.UserId == row.userId && x.FromDate <= row.logDate && x.ToDate >= row.logDate).ToList().FirstOrDefault();
                        if(user != null)
                        {
                            userDesignationWithinDate = user.UserDesignation;
                        }
                    }
                    TimeSpan workingTime;
                    // toDate is nullable. A lifted comparison with null is false, so open-ended
                    // entries never match here and are picked up by the next query.
                    tranUserLateMarkTimings specicDesignationTimings = designationLateMarkDeduction.Where(x=>x.userDesignation == userDesignationWithinDate && row.logDate >= x.fromDate && x.toDate >= row.logDate).FirstOrDefault();
                    if(specicDesignationTimings != null)
                    {
                        workingTime = specicDesignationTimings.logTime;
                        lateMarkDeductionAmount = specicDesignationTimings.deduction;
                    }
                    else
                    {
                        // This falls back to an open-ended entry, one with a null toDate, that
                        // started on or before the log date.
                        tranUserLateMarkTimings basicTimings = designationLateMarkDeduction.Where(x => x.userDesignation == userDesignationWithinDate && row.logDate >= x.fromDate && x.toDate == null).FirstOrDefault();
                        if(basicTimings != null)
                        {
                            workingTime = basicTimings.logTime;
                            lateMarkDeductionAmount = basicTimings.deduction;
                        }
                        else
                        {
                            // The default threshold is 11:30 with a 0.5 deduction. Because
                            // specicDesignationTimings stays null in this case, the check below
                            // skips all deductions for the row.
                            workingTime = TimeSpan.Parse("11:30");
                            lateMarkDeductionAmount = (decimal)0.5;
                        }
                        specicDesignationTimings = basicTimings;
                    }
                    // One userId gets a 10:30 threshold whatever its designation entry says. The
                    // deduction amount still comes from the entry.
                    if(row.userId == 40216)
                    {
                        workingTime = TimeSpan.Parse("10:30");
                    }
                    // For log dates within a fixed window, the threshold moves 30 minutes later.
                    // 11:30 becomes 12:00, and the per-user 10:30 becomes 11:00.
                    if(row.logDate >= new DateTime(2025, 5, 26) && row.logDate <= new DateTime(2025, 9, 30))
                    {
                        workingTime = workingTime.Add(TimeSpan.FromMinutes(30));
                    }
                    
                    if (preUser != row.employeeName)
                    {
                        preUser = row.employeeName;
                    }
                    // Future dates, dates before joining, and designations with no timing entry
                    // get no deductions.
                    if (row.logDate <= DateTime.Now && row.logDate >= row.joiningDate && specicDesignationTimings != null)
                    {
                        #region "Deduction Calculation"
                        // Takes the first leave of any type that covers the log date.
                        var leave = leavelist.Where(x => x.userId == row.userId && row.logDate >= x.fromDate && row.logDate <= x.toDate).FirstOrDefault();
                        // Dates are compared through their short-date strings. Any holiday other
                        // than a "Working Saturday" entry skips the row, leaving its values at
                        // zero.
                        List<MSTHoliday> sundayHoliday = holidayList.Where(x => x.holidayDate.ToShortDateString() == row.logDate.ToShortDateString() && x.holidayType != "Working Saturday").ToList();
                        if (sundayHoliday.FirstOrDefault() == null)
                        {
                            if (row.logDate.DayOfWeek == DayOfWeek.Saturday)
                            {
                                // Saturdays other than the working one are skipped, except for the
                                // Admin Team and Head-HR, whose Saturdays are checked below.
                                if(row.logDate.Day != secondWorkingDay.Day && row.teamType != "Admin Team" && userDesignationWithinDate != "Head-HR")
                                {
                                    continue;
                                }
                            }
                            // Sundays never get deductions.
                            if (row.logDate.DayOfWeek != DayOfWeek.Sunday)
                            {
                                if (leave != null)
                                {
                                    // When the first covering leave is a TimesheetDeduction leave,
                                    // its day count becomes tsLeaveDeduction. Punch times are not
                                    // checked on leave days.
                                    if (leave.leaveTypeId == (int)leaveType.TimesheetDeduction)
                                    {
                                        row.tsLeaveDeduction = leave.totalLeaveTakenDays.Value;
                                    }
                                    else
                                    {
                                        // Another leave may come first in the list, so the list is
                                        // searched again for any TimesheetDeduction leave covering
                                        // the date. If none is found, the value is 0.
                                        if (leavelist.Where(x => x.leaveTypeId == (int)leaveType.TimesheetDeduction && x.userId == row.userId && row.logDate >= x.fromDate && row.logDate <= x.toDate).FirstOrDefault() != null)
                                        {
                                            row.tsLeaveDeduction = leavelist.Where(x => x.leaveTypeId == (int)leaveType.TimesheetDeduction && x.userId == row.userId && row.logDate >= x.fromDate && row.logDate <= x.toDate).FirstOrDefault().totalLeaveTakenDays.Value;

                                        }
                                        else
                                        {
                                            row.tsLeaveDeduction = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    row.tsLeaveDeduction = 0;
                                    // A meeting covering the date skips all punch checks, leaving
                                    // only the reset values.
                                    if (malingList.Where(x => x.userId == row.userId && row.logDate >= x.fromDate && row.logDate <= x.toDate).FirstOrDefault() == null)
                                    {
                                        //manual adjust
                                        TimeSpan esslFrom = TimeSpan.Parse("0");
                                        TimeSpan esslTo = TimeSpan.Parse("0");
                                        TimeSpan esslTotal = TimeSpan.Parse("0");

                                        // Manually adjusted rows use the manual from, to and total
                                        // times in place of the recorded punches.
                                        if (row.esslManulAdjust == true)
                                        {
                                            // The value's ToString text is parsed back with the
                                            // "g" format in the current culture. A value that
                                            // fails to parse stays zero.
                                            TimeSpan.TryParseExact((row.esslManualFromTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslFrom);
                                            TimeSpan.TryParseExact((row.esslManualToTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTo);
                                            TimeSpan.TryParseExact((row.esslManualTotalTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTotal);
                                        }
                                        else
                                        {
                                            TimeSpan.TryParseExact((row.esslFromTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslFrom);
                                            TimeSpan.TryParseExact((row.esslToTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTo);
                                            TimeSpan.TryParseExact((row.esslTotalTime).ToString(), "g", System.Globalization.CultureInfo.CurrentCulture, out esslTotal);
                                        }
                                        if (esslFrom != emptySpan)
                                        {
                                            // A punch-in with no punch-out, or with the same time
                                            // for both, counts as a single punch.
                                            if (esslTo == emptySpan || esslFrom == esslTo)
                                            {
                                                var nextEntry = listTimeSheetData.ToList().Where(x => x.isEsslDeductionApplicable == true && (x.logDate == row.logDate.AddDays(1) && x.employeeName == row.employeeName)).FirstOrDefault();
                                                // Only the same employee's next-day row that is also
                                                // deduction-applicable is considered. Its first
                                                // punch must be at or before 06:00.
                                                if (nextEntry != null && nextEntry.esslFromTime <= minimumWorkingTime)
                                                {
                                                    #region "Code to manage non punch Out if the employee comes in morning and goes mid night"
                                                    // The employee is treated as leaving at 23:59 with 8
                                                    // hours worked, or 9 for the Admin Team except
                                                    // Head-HR. This lets the day pass the total-hours
                                                    // checks below.
                                                    esslTo = TimeSpan.Parse("23:59");
                                                    esslTotal = TimeSpan.Parse("08:00");
                                                    if (row.teamType == "Admin Team" && userDesignationWithinDate != "Head-HR")
                                                    {
                                                        esslTotal = TimeSpan.Parse("09:00");
                                                    }
                                                    #endregion
                                                }
                                            }
                                        }

                                        #region "75% missing basic logic done "
                                        // The Admin Team, except Head-HR, follows stricter rules.
                                        // Head-HR falls through to the normal branch.
                                        if (row.teamType == "Admin Team" && userDesignationWithinDate != "Head-HR")
                                        {
                                            #region "Admin Team Calculation"

                                            //Admin Team Calculation Flow for Date : 27-11-2024
                                            if (row.logDate.DayOfWeek == DayOfWeek.Saturday)
                                            {
                                                // Non-working Saturdays are handled here and then
                                                // skipped. The working Saturday falls through to the
                                                // weekday rules.
                                                if (row.logDate.Day != secondWorkingDay.Day)
                                                {
                                                    // With no punches at all, esslInOutMissing is set to
                                                    // 1. Otherwise, for dates from a fixed start onward,
                                                    // fewer than 6 hours gives 0.5.
                                                    if (esslFrom == emptySpan && esslTo == emptySpan)
                                                    {
                                                        row.esslInOutMissing = 1;
                                                    }
                                                    else if (row.logDate >= new DateTime(2025, 1, 1))
                                                    {
                                                        #region "Admin Team Saturday Logic"

                                                        if (esslTotal < TimeSpan.Parse("06:00"))
                                                        {
                                                            row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                        }
                                                        #endregion
                                                    }
                                                    // Two userIds have both values cleared on these
                                                    // Saturdays.
                                                    if(row.userId == 40176 || row.userId == 40216)
                                                    {
                                                        row.esslInOutMissing = 0;
                                                        row.esslTotalHoursNotCompleted = 0;
                                                    }
                                                    continue;
                                                }
                                            }
                                            // On weekdays, no punches gives esslInOutMissing 1.
                                            // Otherwise, for dates from a fixed start onward,
                                            // fewer than 9 hours gives 0.5 and ends the checks for
                                            // the row.
                                            if (esslFrom == emptySpan && esslTo == emptySpan)
                                            {
                                                row.esslInOutMissing = 1;
                                            }
                                            else if (row.logDate >= new DateTime(2025, 1, 1))
                                            {
                                                #region "Admin Team Logic : 12-10-2024"
                                                if (esslTotal < TimeSpan.Parse("09:00"))
                                                {
                                                    row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                    continue;
                                                }
                                                #region "Specific Users Logout Timings" 
                                                // Three userIds must log out no earlier than 19:00
                                                // and two no earlier than 19:30. An earlier
                                                // punch-out gives 0.5 and skips the late-mark check.
                                                if (esslTo != emptySpan && esslTo < TimeSpan.Parse("19:00"))
                                                {
                                                    if (row.userId == 46 || row.userId == 45 || row.userId == 82)
                                                    {
                                                        row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                        continue;
                                                    }
                                                }
                                                if(esslTo != emptySpan && esslTo < TimeSpan.Parse("19:30"))
                                                {
                                                    if ( row.userId == 53 || row.userId == 40216)
                                                    {
                                                        row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                        continue;
                                                    }
                                                }
                                                #endregion 
                                                #endregion
                                                #region "Late Mark of Deduction"
                                                // With a threshold of 11:30, a first punch at 11:45
                                                // sets esslLateMarkDeduction to the entry's
                                                // deduction amount.
                                                if (esslFrom > workingTime)
                                                {
                                                    row.esslLateMarkDeduction = lateMarkDeductionAmount;
                                                }
                                                #endregion
                                            }

                                            #endregion"Admin Team Calculation"
                                        }
                                        #endregion
                                        #region "Normal login Calculation"
                                        else
                                        {
                                            #region "Normal Peoples Logic"
                                            // With no punches at all, nothing is set in this
                                            // branch; only the Admin Team gets esslInOutMissing.
                                            if (esslFrom != emptySpan || esslTo != emptySpan)
                                            {
                                                #region "On 09 feb 2025"
                                                // A single punch, or identical in and out times,
                                                // counts as hours not completed.
                                                if (esslFrom == esslTo || esslFrom == emptySpan || esslTo == emptySpan)
                                                {
                                                    row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                }
                                                else if (esslFrom > workingTime)
                                                {
                                                    row.esslLateMarkDeduction = lateMarkDeductionAmount;
                                                }
                                                else if (esslTo < inTime && esslTotal < new TimeSpan(8, 0, 0))
                                                {
                                                    row.esslEarlyGoiningDeduction = (decimal)0.5;
                                                }
                                                else if (esslTotal < outTime)
                                                {
                                                    row.esslTotalHoursNotCompleted = (decimal)0.5;
                                                }
                                                #endregion

                                            }
                                            #endregion
                                        }
                                        #endregion
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            // Every row is included, even those left at zero, so earlier values in the database
            // are overwritten by this run's results.
            var final = listTimeSheetData.Select(x => new
            {
                x.esslId,
                x.esslLateMarkDeduction,
                x.esslEarlyGoiningDeduction,
                x.esslTotalHoursNotCompleted,
                x.tsLeaveDeduction,
                x.esslInOutMissing
            }).ToList();

            SqlParameter[] objParams = new SqlParameter[]
                {
                    new SqlParameter("@data",JsonConvert.SerializeObject(final))
                };
            // All values go in one procedure call as a JSON array of esslId and the five deduction
            // fields.
            SqlDataReader objReader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_updateEsslDeduction", objParams);

            var esslParsedTimesheetData = DataReaderMapToList<tranEsslTimesheetData>(objReader);
            objReader.Close();
            
            // The count covers every row sent, not only the rows that got a deduction.
            return final.Count();
        }

        /// <summary>
        /// Emails one table of all pending invoices to a fixed recipient list. Nothing is sent when
        /// none are pending. Any failure is logged and not rethrown.
        /// </summary>
        public void invoicePendingEMails()
        {
            try
            {
                var clsGetMaster = new DALGetMasters(new tokenDetails());
                // The same encoded filter as the reminder run is used, and the first isDefault
                // account is kept.
                MSTEmailAccount emailAccounts = clsGetMaster.GetMastersList<MSTEmailAccount>(mastersShotNames.masteres.MSTEmailAccount.ToString(), "eyJvcmRlckJ5IjoiZW1haWxJZCBhc2MiLCJ3aGVyZUNsYXVzZSI6IiJ9", false).Where(x => x.isDefault).FirstOrDefault();

                SqlDataReader objReader = SqlHelper.ExecuteReader(GetConectionString(), CommandType.StoredProcedure, "usp_getPaymentPendingInvoice");
                List<TranInvoice> invoiceList = DataReaderMapToList<TranInvoice>(objReader);
                objReader.Close();
                if (invoiceList.Count() > 0)
                {
                    string htmlTable = "<table cellspacing=0 cellpadding=8 border=1>"
                                + "<tbody>"
                                + "<tr>"
                                + "<th>#</th>"
                                + "<th>Invoice Date</th>"
                                + "<th>Invoice No</th>"
                                + "<th>Client Name</th>"
                                + "<th>Partner Incharge</th>"
                                + "<th>Net Invoice Amount</th>"
                                + "</tr>"
                                + "@@row"
                                + "</tbody>"
                                + "</table>";
                    StringBuilder strRows = new StringBuilder();
                    // i gives each row a serial number starting at 1.
                    int i = 0;
                    foreach (TranInvoice ti in invoiceList)
                    {
                        i = i + 1;
                        strRows.Append("<tr>");
                        strRows.Append("<td>" + i.ToString() + "</td>");
                        strRows.Append("<td>" + ti.invoiceDate.ToString("dd/MM/yyyy") + "</td>");
                        strRows.Append("<td>" + ti.invoiceTextNo + "</td>");
                        strRows.Append("<td>" + ti.clientName + "</td>");
                        strRows.Append("<td>" + ti.partnerName + "</td>");
                        strRows.Append("<td style='text-align:right;'>" + ti.invoiceFinalAmt.ToString() + "</td>");
                        strRows.Append("</tr>");
                    }
                    htmlTable = htmlTable.Replace("@@row", strRows.ToString());
                    using MailMessage mail = new MailMessage();
                    using SmtpClient SmtpServer = new SmtpClient(emailAccounts.host);
                    SmtpServer.Port = Convert.ToInt32(emailAccounts.sendingPort);
                    SmtpServer.Credentials = new NetworkCredential(emailAccounts.emailId, emailAccounts.passwords);
                    SmtpServer.EnableSsl = emailAccounts.eableSSL;

                    mail.From = new MailAddress(emailAccounts.emailId);
                    mail.IsBodyHtml = true;
                    // The fixed recipient list is filtered and cleaned the same way as in
                    // sendEmail.
                    foreach (string toEmail in "accounts.one@company.example;accounts.two@company.example;accounts.three@company.example".Split(';')) 
                    {
                        if (!string.IsNullOrEmpty(toEmail) && toEmail != "excluded.user@company.example")
                        {
                            mail.To.Add(toEmail.Replace(",", "").Replace(";", "").Replace(" ", ""));
                        }
                    }
                    // The billing address is copied, as on the installment reminders.
                    mail.CC.Add("billing@company.example");
                    mail.Subject = " Reminder :- Below invoice payments are pending";
                    mail.Body = htmlTable;
                    SmtpServer.Send(mail);
                }
            }
            catch (Exception ex)
            {
                MessageWriteToFile message = new MessageWriteToFile(ex);
                message.WriteToFile(string.Empty);
            }
        }

        /// <summary>
        /// Emails login details to one user when userid is above zero, or to every eligible user
        /// otherwise. Each send's failure is logged and the loop continues.
        /// </summary>
        public void userEmailsSending(long userid)
        {
            List<User> allUsers;
            CommonFilters filters = new CommonFilters();
            filters.orderBy = "fullname asc";
            // The filter is only used when userid is above zero.
            filters.whereClause = " where userId= " + userid.ToString() + " ";
            if (userid > 0)
            {
                allUsers = new DALGetMasters(null).GetMastersList<User>(mastersShotNames.masteres.MSTUser.ToString(), JsonConvert.SerializeObject(filters).ToString().ToBase64(),true);
            }
            else
            {
                // Lists all users ordered by fullname, without a filter.
                allUsers = new DALGetMasters(null).GetMastersList<User>(mastersShotNames.masteres.MSTUser.ToString(), "{\"orderBy\":\"fullname asc\",\"whereClause\":\"\"}".ToBase64(),true);
            }
            var testEmails = new StringBuilder();
            foreach (User row in allUsers)
            {
                // Only users with userId above 10 who are not deleted, have an active login and
                // have login details added get an email.
                if (row.userId > 10 && !row.isDeleted && row.loginActive && row.loginDetailsAdded) 
                {
                    try
                    {
                        using MailMessage mail = new MailMessage();
                        using SmtpClient SmtpServer = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"]);

                        mail.From = new MailAddress(System.Configuration.ConfigurationManager.AppSettings["SmtpSender"]);
                        mail.To.Add(row.emailId);

                        mail.Subject = "Login credentials for BRIRETOR Leave Module";
                        
                        mail.Body = "Login credentials for BRIRETOR Leave Module<br>"
                                    + "<p>Dear User,</p><br>"
                                    + "<p>Following are the login credentials for : " + row.fullName + " <br>"
                                    + "URL : <a href=\"http://webapp.example\" target=\"_blank\">http://webapp.example</a><br>"
                                    + "Username&nbsp;: " + row.username + " <br>"
                                    + "Password&nbsp;&nbsp;: " + row.passwords + " <br>"
                                    + "</p><br>"
                                    + "<span>"
                                    + "<i><b>Note - The BRIRETOR Leave module is exclusively designed for the purpose of accessing information related to your leaves, work from home (WFH) status, in-out time, meetings, and balance leave-WFH.</b></i><br>"
                                    + "<br> For any inquiries regarding this module, please do not hesitate to contact. "
                                    + "<span><br>"
                                    + "<p>Thank You.</p>";

                        // The copy for the log has the password line swapped for asterisks. It is
                        // appended before sending, so a user whose send fails still appears in the
                        // log.
                        testEmails.Append(mail.Body.ToString().Replace("Password&nbsp;&nbsp;: " + row.passwords + " <br>", "Password&nbsp;&nbsp;: ******** <br>") + "<br><br><br>");
                        mail.IsBodyHtml = true;

                        SmtpServer.Port = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["SmtpPort"]);
                        SmtpServer.Credentials = new System.Net.NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["SmtpSender"], System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]);
                        SmtpServer.EnableSsl = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["SmtpSsl"]);

                        SmtpServer.Send(mail);
                        // Waits 2 seconds after each successful send. A failed send throws before
                        // this line, so it adds no pause.
                        System.Threading.Thread.Sleep(2000);
                    }
                    catch(Exception ex)
                    {
                        MessageWriteToFile message = new MessageWriteToFile(ex);
                        message.WriteToFile(string.Empty);
                    }
                }
            }
            // All copied bodies are written once at the end. If no user qualified, an empty string
            // is written.
            MessageWriteToFile messageData = new MessageWriteToFile(testEmails.ToString());
            messageData.WriteToFile(string.Empty);
        }
    }
}
