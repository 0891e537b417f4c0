using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Project.Data.DAL;
using Project.Models.Functions;
using Project.Models.Model;
using Xunit;

namespace DorneDex.Tests
{
    /// <summary>
    /// The data layer's own runs, called directly (DALEmailActivity, DALHandShake, the reports of DALTransactions, DALManageLeave,
    /// DALMusterCustomReport) on data made through the API and the DAL; mails are read from the SMTP receiver's Maildir (.run/mail)
    /// </summary>
    public class ActivityTests
    {
        static readonly tokenDetails admin = new tokenDetails { userId = 1 };
        static readonly string root = Api.Root();
        static readonly DateTime today = DateTime.Today;
        // eSSL month: a 2025 month after the admin-team rules begin (1 Jan) and before the half hour of summer (26 May)
        static readonly DateTime first = new DateTime(2025, new Random().Next(1, 5), 1);
        static readonly DateTime m1 = first.AddDays((8 - (int)first.DayOfWeek) % 7);
        static readonly DateTime sat3 = first.AddDays(((int)DayOfWeek.Saturday - (int)first.DayOfWeek + 7) % 7 + 14);
        static readonly Lazy<Letters> letters = new Lazy<Letters>(() => new Letters());
        static readonly Lazy<Month> month = new Lazy<Month>(() => new Month());

        static string D(DateTime d) { return d.ToString("yyyy-MM-dd"); }

        static object Sql(string text)
        {
            return SqlHelper.ExecuteScalar(new DALCommon().GetConectionString(), System.Data.CommandType.Text, text);
        }

        static string[] Mails(string marker)
        {
            return Directory.GetFiles(Path.Combine(root, ".run/mail/new")).Select(File.ReadAllText).Where(m => m.Contains(marker)).ToArray();
        }

        static long Id(string route, string where, string idCol = "id")
        {
            return (long)Api.GetTracked("api/masters/" + route + "/get", JsonConvert.SerializeObject(new { whereClause = where, orderBy = "", loadAllData = false })).Json.Single()[idCol];
        }

        /// <summary>
        /// HostingEnvironment.MapPath answers null outside the web app: a request of the app's folder stands in for it (marked hosted,
        /// so that the configuration, which System.Web takes over from then on, is the app's Web.config)
        /// </summary>
        class AppRequest : SimpleWorkerRequest
        {
            static readonly string app = Path.Combine(root, "src/DorneDex/");
            public AppRequest() : base("/", app, "", "", TextWriter.Null) { }
            public override string MapPath(string path) { return Path.Combine(app, path.TrimStart('~', '/')); }

            public static string Use()
            {
                AppDomain.CurrentDomain.SetData(".appVPath", "/");
                AppDomain.CurrentDomain.SetData(".appPath", app);
                AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
                HttpContext.Current = new HttpContext(new AppRequest());
                return app;
            }
        }

        /// <summary>
        /// A client and partner of their own; letter 1 with an installment due 10 days ago (and one to come), its Word and PDF files
        /// and two CC members; letter 2 invoiced from its due installment (unpaid), and a manual invoice paid by one receipt, both dated today
        /// </summary>
        class Letters
        {
            public string client = Api.Unique("actClient"), code = Api.Unique("A").ToUpper(), clientMail, text1, text2, unpaid, paid;
            public long partnerId, el1, el2;
            public DateTime elDate = today.AddDays(-new Random().Next(40, 4000));

            public Letters()
            {
                clientMail = client + "@client.example";
                Assert.Equal(200, Api.Post("api/masters/client/Save", new { names = client, addresss = "1 Main Road", emailIds = clientMail }).statusCode);
                Assert.Equal(200, Api.Post("api/masters/partner/Save", new { names = code, code, designation = "Partner", emailIds = "p@firm.example" }).statusCode);
                int clientId = (int)Id("client", " where names='" + client + "'");
                partnerId = Id("partner", " where code='" + code + "'");
                var dal = new DALTransactions(admin);
                Func<DateTime[], string, long> letter = (dates, cc) =>
                {
                    var el = new TranEngagementLetter { elDate = elDate, clientID = clientId, partnerID = (int)partnerId, totalFees = 1000 * dates.Length,
                        noOfInstallments = dates.Length, ccMembers = cc, teamIds = "1", isFileModified = true,
                        installMentJson = JsonConvert.SerializeObject(dates.Select(d => new { installMentDate = d, installMentAmt = 1000 })),
                        elWordFileName = client + ".docx", elWordFile = "data:application/octet-stream;base64,AQID",
                        elPDFFileName = client + ".pdf", elPDFFile = "data:application/pdf;base64,BAUG" };
                    Assert.Equal("Saved Successfully", dal.SaveEL(el).displayMsg);
                    return el.elID;
                };
                el1 = letter(new[] { today.AddDays(-10), today.AddDays(30) }, "cc1@act.example;cc2@act.example");
                el2 = letter(new[] { today.AddDays(-5) }, "");
                text1 = dal.elEditObj(el1.ToString().ToBase64()).Single().elTextNo;
                text2 = dal.elEditObj(el2.ToString().ToBase64()).Single().elTextNo;
                Assert.Equal(200, dal.generateInvoiceFromEl(el2.ToString().ToBase64()).statusCode);
                Assert.Equal(200, dal.SaveInvoice(new TranInvoice { partnerID = (int)partnerId, clientID = clientId, invoiceDate = today, invoiceAmt = 500,
                    invoiceFinalAmt = 500, invoiceOutStandingAmt = 0, invoiceCreatedFrom = "Manual",
                    recieptList = "[{\"recieptDate\":\"" + D(today) + "\",\"recieptAmt\":500,\"mode\":\"NEFT\"}]" }).statusCode);
                string[] numbers = dal.invList(JsonConvert.SerializeObject(new { orderBy = "invoiceID asc", whereClause = " where partnerID=" + partnerId }).ToBase64())
                    .Select(x => x.invoiceTextNo).ToArray();
                Assert.Equal(2, numbers.Length);
                unpaid = numbers[0];
                paid = numbers[1];
            }
        }

        /// <summary>
        /// Not while another run is under way; then to the client and the CC members with the letter's files, and not again
        /// </summary>
        [Fact]
        public void ReminderMailCarriesTheLetterFilesToClientAndCcOnce()
        {
            Letters l = letters.Value;
            Sql("INSERT INTO tranEmailActivity (tranType, startDateTime) VALUES ('ELInstallmentEmail', NOW())");
            new DALEmailActivity().SendEmailDailyForEL();
            Assert.Empty(Mails("Subject: " + l.text1 + " "));
            Sql("UPDATE tranEmailActivity SET endDateTime = NOW() WHERE endDateTime IS NULL");
            new DALEmailActivity().SendEmailDailyForEL();
            string mail = Mails("Subject: " + l.text1 + " Engagement Installment Reminder").Single();
            string to = mail.Split('\n').Single(x => x.StartsWith("X-RcptTo:"));
            foreach (string address in new[] { l.clientMail, "cc1@act.example", "cc2@act.example", "billing@company.example" })
                Assert.Contains(address, to);
            Assert.Contains("filename=" + l.client + ".docx", mail);
            Assert.Contains("filename=" + l.client + ".pdf", mail);
            Assert.Contains(l.client, mail);

            new DALEmailActivity().SendEmailDailyForEL();
            Assert.Single(Mails("Subject: " + l.text1 + " "));
            Assert.Empty(Mails("Subject: " + l.text2 + " "));
        }

        [Fact]
        public void PendingInvoicesAreMailedAsATable()
        {
            Letters l = letters.Value;
            new DALEmailActivity().invoicePendingEMails();
            string mail = Mails("<td>" + l.unpaid + "</td>").Single();
            Assert.Contains("Subject: Reminder :- Below invoice payments are pending", mail);
            Assert.Contains("<td>" + l.client + "</td><td>" + l.code + "</td>", mail);
            Assert.DoesNotContain(l.paid, mail);
        }

        [Fact]
        public void InvitationMailsTheLoginAndLogsTheMailWithoutPassword()
        {
            string name = Api.Unique("actInv");
            Assert.Equal(200, Api.Post("api/masters/user/Save", MastersTests.UserBody(name)).statusCode);
            long id = Id("user", " where username='" + name + "'", "userId");
            Assert.Equal(200, Api.GetTracked("api/account/sendInvitation", id.ToString()).statusCode);
            string mail = Mails("Username&nbsp;: " + name + " ").Single();
            Assert.Contains("X-RcptTo: " + name + "@user.example", mail);
            Assert.Contains("Password&nbsp;&nbsp;: pw1 ", mail);
            string log = File.ReadAllText(Path.Combine(root, "src/DorneDex/Logs/Log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt"));
            Assert.Contains("Username&nbsp;: " + name + " <br>Password&nbsp;&nbsp;: ******** <br>", log);

            // invitations asked at the same time each log their mails and answer
            var asked = Enumerable.Range(0, 20).Select(i => System.Threading.Tasks.Task.Run(() => Api.GetTracked("api/account/sendInvitation", "999999999"))).ToArray();
            Assert.All(asked, a => Assert.Equal(200, a.Result.statusCode));
        }

        [Fact]
        public void LoeReportWritesTheLettersWithTheirInstallments()
        {
            Letters l = letters.Value;
            string app = AppRequest.Use();
            string url = new DALTransactions(admin).LOEInputFormatReportHTMLTOEXCEL(new ExportInput { fromDate = l.elDate, toDate = l.elDate });
            using (var book = new XLWorkbook(app + url))
            {
                IXLRow row = book.Worksheet(1).RowsUsed().Single(r => r.Cell(1).GetString() == l.text2);
                Assert.Equal(new[] { l.client, l.code, "Administrator", "1000", "1", "1", "0" },
                    new[] { 3, 7, 8, 9, 10, 11, 12 }.Select(c => row.Cell(c).GetString().Replace(".00", "")));
                Assert.Equal(new[] { l.unpaid, "Unpaid" }, new[] { row.Cell(16).GetString(), row.Cell(19).GetString() });
                Assert.Equal("1 Installment", book.Worksheet(1).Cell(1, 15).GetString());
            }
            // a range without letters gives a report of the headers alone
            DateTime none = new DateTime(1990, 1, 1);
            Assert.True(File.Exists(app + new DALTransactions(admin).LOEInputFormatReportHTMLTOEXCEL(new ExportInput { fromDate = none, toDate = none })));
            HttpContext.Current = null;
        }

        [Fact]
        public void InvoiceReportsAnswerThePartnersInvoicesAndReceipts()
        {
            Letters l = letters.Value;
            var dal = new DALTransactions(admin);
            List<InvoiceChartReport> chart = dal.getChartReport(new ExportInput { partnerID = (int)l.partnerId, fromDate = today, toDate = today });
            Assert.Equal(new[] { l.unpaid, l.paid }, chart.Select(x => x.invoiceTextNo));
            Assert.Equal(new[] { "500.00", "NEFT", D(today), l.code }, new[] { chart[1].recieptAmt, chart[1].mode, chart[1].recieptDate, chart[1].partnerName });
            List<CommonReport> byPartner = dal.GetReportsData(today, today, "InvoiceReportByPartner", l.partnerId.ToString());
            Assert.Equal(new[] { 1000m, 500m }, byPartner.Select(x => x.invoiceFinalAmt));
            Assert.Equal(new[] { 1000m, 0m }, byPartner.Select(x => x.invoiceOutStandingAmt));
            Assert.Empty(dal.GetReportsData(today.AddDays(1), today.AddDays(1), "InvoiceReportByPartner", l.partnerId.ToString()));
            Assert.Equal(new[] { l.unpaid, l.paid }, dal.GetAllPartnerInvocie(today, today).Where(x => x.partnerName == l.code).Select(x => x.invoiceTextNo));
            Assert.Equal(l.paid, dal.geInvoiceWord(Sql("SELECT invoiceID FROM TranInvoice WHERE invoiceTextNo = '" + l.paid + "'").ToString().ToBase64()).invoiceTextNo);
            Func<string, string[]> details = status => dal.GetInvoiceDetails(today, today, status).Rows.Cast<System.Data.DataRow>()
                .Select(r => (string)r["invoiceTextNo"]).Where(n => n == l.paid || n == l.unpaid).ToArray();
            Assert.Equal(new[] { l.unpaid }, details("Unpaid"));
            Assert.Equal(new[] { l.paid }, details("Paid"));
            Assert.Equal(new[] { l.unpaid, l.paid }, details(""));
        }

        [Fact]
        public void SearchAndReplaceChangesTheWordsOfTheDocument()
        {
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Dear clientName, ")), new Run(new Text("fees loeFees")))));
            byte[] result = new DALTransactions(null).SearchAndReplace(stream.ToArray(), new Dictionary<string, string> { { "clientName", "Acme" }, { "loeFees", "1,000" } });
            using (var doc = WordprocessingDocument.Open(new MemoryStream(result), false))
                Assert.Equal("Dear Acme, fees 1,000", doc.MainDocumentPart.Document.Body.InnerText);
        }

        [Fact]
        public void SampleMusterWorkbookIsWritten()
        {
            File.Delete("D:\\output.xlsx");
            new DALMusterCustomReport(null).GenerateMusterReport();
            using (var book = new XLWorkbook("D:\\output.xlsx"))
            {
                Assert.Equal(new[] { "Sheet 3", "Sheet 2", "Sheet 1", "Sheet 0" }, book.Worksheets.Select(s => s.Name));
                Assert.Contains("08:15", book.Worksheet(1).Cell(2, 2).GetString());
            }
            File.Delete("D:\\output.xlsx");
        }

        static long NewUser(string name, string team, string designation, bool essl = true)
        {
            Assert.Equal(200, Api.Post("api/masters/user/Save", new { fullName = name, username = name, emailId = name + "@act.example", passwords = "pw", roleId = 2,
                loginActive = true, teamType = team, userDesignation = designation, isEsslDeductionApplicable = essl, joiningDate = "2000-01-01", dobDate = "1990-01-01" }).statusCode);
            return Id("user", " where username='" + name + "'", "userId");
        }

        /// <summary>
        /// The eSSL month: N (audit team, Associate: late after 10:30), A (admin team, Admin: 10:30), H (Manager, 11:30, made Associate today),
        /// each with punches of the second week; N's leave, meeting and late days of the third week; T's timesheet of the first two weeks
        /// around a holiday; all imported through ESSLLocalToServerDAta and the timesheet import
        /// </summary>
        class Month
        {
            public string fy = (first.Month > 3 ? first.Year : first.Year - 1) + "-" + ((first.Month > 3 ? first.Year : first.Year - 1) + 1) % 100;
            public string nameN = Api.Unique("actN"), nameA = Api.Unique("actA"), nameH = Api.Unique("actH"), nameT = Api.Unique("actT");
            public long n, a, h, t;

            public Month()
            {
                n = NewUser(nameN, "Audit Team", "Associate");
                a = NewUser(nameA, "Admin Team", "Admin");
                h = NewUser(nameH, "Audit Team", "Manager");
                t = NewUser(nameT, "Audit Team", null, false);
                Assert.Equal(200, Api.Post("api/masters/user/Save", new { userId = h, fullName = nameH, username = nameH, emailId = nameH + "@act.example", roleId = 2,
                    loginActive = true, teamType = "Audit Team", userDesignation = "Associate", isEsslDeductionApplicable = true, joiningDate = "2000-01-01", dobDate = "1990-01-01" }).statusCode);
                Assert.Equal(200, Api.Post("api/masters/holiday/Save", new { names = Api.Unique("actHol"), holidayDate = D(m1.AddDays(1)), finYear = fy, holidayType = "Holiday" }).statusCode);
                Assert.Equal("Saved Successfully", Api.Post("api/manageLeave/leaveapp/Save", new { applicationId = 0, userId = n, finYear = fy, leaveTypeId = 1,
                    fromDate = D(m1.AddDays(14)), toDate = D(m1.AddDays(14)), fromDayType = "Full", toDayType = "Full", reason = "test", totalLeaveTakenDays = 1 }).displayMsg);
                Assert.Equal("Saved Successfully", Api.Post("api/manageLeave/manageMetting/Save", new { fromDate = D(m1.AddDays(15)), toDate = D(m1.AddDays(15)),
                    isAllDay = true, meetingNote = "audit", userIds = n.ToString(), mlocation = "Client", groupId = "" }).displayMsg);

                var punches = new List<ESSLDataImport>();
                Action<string, DateTime, string, string> punch = (who, day, from, to) => punches.Add(new ESSLDataImport { logDate = day, EmployeeName = who,
                    logInDateTime = day.Add(TimeSpan.Parse(from)), logOutDateTime = day.Add(TimeSpan.Parse(to)) });
                punch(nameN, m1.AddDays(7), "09:30", "18:30"); punch(nameN, m1.AddDays(8), "10:45", "19:30"); punch(nameN, m1.AddDays(9), "09:00", "16:00");
                punch(nameN, m1.AddDays(10), "10:00", "17:45"); punch(nameN, m1.AddDays(11), "09:30", "09:30"); punch(nameN, m1.AddDays(14), "11:00", "19:00");
                punch(nameN, m1.AddDays(15), "11:00", "19:00"); punch(nameN, m1.AddDays(16), "10:50", "19:30"); punch(nameN, sat3, "11:00", "19:00");
                punch(nameA, m1.AddDays(7), "09:30", "19:30"); punch(nameA, m1.AddDays(9), "09:30", "17:30"); punch(nameA, m1.AddDays(10), "10:45", "20:00");
                punch(nameA, sat3, "10:00", "15:00"); punch(nameH, m1.AddDays(7), "11:00", "20:00");
                new DALEmailActivity().ESSLLocalToServerDAta(JsonConvert.SerializeObject(punches));

                Assert.Equal(200, Api.Post("api/handShake/importTS/Save", new[] { "04:00", "03:00", "04:59", "02:00", "01:00", "06:00", "04:00" }
                    .Select((time, i) => new { employeeName = nameT, logDate = D(m1.AddDays(i < 5 ? i : i + 2)), totalTime = time })).statusCode);
            }
        }

        static Func<DateTime, decimal[]> Deductions(long user, string field = null)
        {
            JArray rows = (JArray)Api.Post("api/handShake/importTS/manageAttendanceList", new { Year = first.Year.ToString(), month = first.Month, userId = user }).Json;
            string[] fields = field != null ? new[] { field }
                : new[] { "esslLateMarkDeduction", "esslEarlyGoiningDeduction", "esslTotalHoursNotCompleted", "esslInOutMissing" };
            return d => fields.Select(f => (decimal)rows.Single(x => (DateTime)x["logDate"] == d)[f]).ToArray();
        }

        /// <summary>
        /// Late mark, early going, hours not completed, one punch only; leave, meeting and other Saturdays exempt; the admin team's missing
        /// in/out, nine hours and Saturday's six; the designation held on the day (history) sets the in-time
        /// </summary>
        [Fact]
        public void EsslImportComputesTheDeductionsOfEachDay()
        {
            Month m = month.Value;
            var n = Deductions(m.n);
            Assert.Equal(new[] { 0m, 0, 0, 0 }, n(m1.AddDays(7)));
            Assert.Equal(new[] { 0.5m, 0, 0, 0 }, n(m1.AddDays(8)));
            Assert.Equal(new[] { 0m, 0.5m, 0, 0 }, n(m1.AddDays(9)));
            Assert.Equal(new[] { 0m, 0, 0.5m, 0 }, n(m1.AddDays(10)));
            Assert.Equal(new[] { 0m, 0, 0.5m, 0 }, n(m1.AddDays(11)));
            foreach (DateTime exempt in new[] { m1.AddDays(14), m1.AddDays(15), sat3 })
                Assert.Equal(new[] { 0m, 0, 0, 0 }, n(exempt));
            var a = Deductions(m.a);
            Assert.Equal(new[] { 0m, 0, 0, 0 }, a(m1.AddDays(7)));
            Assert.Equal(new[] { 0m, 0, 0, 1 }, a(m1.AddDays(8)));
            Assert.Equal(new[] { 0m, 0, 0.5m, 0 }, a(m1.AddDays(9)));
            Assert.Equal(new[] { 0.5m, 0, 0, 0 }, a(m1.AddDays(10)));
            Assert.Equal(new[] { 0m, 0, 0.5m, 0 }, a(sat3));
            Assert.Equal(new[] { 0m, 0, 0, 0 }, Deductions(m.h)(m1.AddDays(7)));

            string filter = JsonConvert.SerializeObject(new { reportType = "ALL", month = first.Month, year = first.Year, totalDays = DateTime.DaysInMonth(first.Year, first.Month) });
            JToken day = Api.GetTracked("api/manageLeave/muster/get", filter).Json.Single(x => (string)x["employeeName"] == m.nameN && (int)x["singleDate"] == m1.Day + 8);
            Assert.Contains("<div >10:45</div><div >19:30</div><div >08:45</div>", (string)day["displayText"]);
            Assert.Contains("<div style='color:orange;font-weight:bold;'>0.50</div>", (string)day["displayText"]);
        }

        [Fact]
        public void EsslHandShakeRecomputesTheMonthAndRecordsItsRun()
        {
            Month m = month.Value;
            DateTime day = m1.AddDays(16);
            Assert.Equal(new[] { 0.5m }, Deductions(m.n, "esslLateMarkDeduction")(day));
            Assert.Equal(200, Api.Post("api/handShake/importTS/saveManageAttendance", new { logDate = D(day), userId = m.n, esslManulAdjust = true,
                esslManualFromTime = "09:30:00", esslManualToTime = "18:30:00", esslManualTotalTime = "09:00:00", esslManualAdjustReason = "card" }).statusCode);
            string logDate = first.Month + "_" + first.Year;
            int total = new DALEmailActivity().esslDataHandShake("test", logDate);
            Assert.True(total >= 4 * DateTime.DaysInMonth(first.Year, first.Month));
            Assert.Equal(new[] { 0m }, Deductions(m.n, "esslLateMarkDeduction")(day));
            Assert.EndsWith("trackingID " + logDate + "; total Records " + total + ";",
                (string)Sql("SELECT error FROM tblCronJobActivity WHERE activityType = 'esslHandShake' AND endDateTime IS NOT NULL ORDER BY id DESC LIMIT 1"));
        }

        /// <summary>
        /// Under five hours a quarter day, from the fourth short day in a row a third; a holiday is skipped, a full day starts again
        /// </summary>
        [Fact]
        public void TimesheetDeductionsFollowShortDaysInARow()
        {
            Month m = month.Value;
            new DALHandShake(admin).CalculateTimesheetDeductions(first.Month, first.Year);
            var t = Deductions(m.t, "tsLeaveDeduction");
            Assert.Equal(new[] { 0.25m, 0, 0.25m, 0.25m, 0.33m, 0, 0.25m },
                new[] { 0, 1, 2, 3, 4, 7, 8 }.Select(i => t(m1.AddDays(i)).Single()));
        }

        [Fact]
        public void MeetingListAndLateMarkTimingsAreAnswered()
        {
            Month m = month.Value;
            JToken meeting = JArray.Parse(new DALManageLeave(admin).GetMeetingList(m.n.ToString().ToBase64()).responseContent).Single();
            Assert.Equal(new[] { D(m1.AddDays(15)), "audit", m.nameN }, new[] { ((DateTime)meeting["fromDate"]).ToString("yyyy-MM-dd"), (string)meeting["meetingNote"], (string)meeting["employeeName"] });
            Assert.Contains(new DALManageLeave(null).GetLateMarkTimingDeductions(),
                x => x.userDesignation == "Associate" && x.logTime == new TimeSpan(10, 30, 0) && x.deduction == 0.5m && x.toDate == null);
        }
    }
}
