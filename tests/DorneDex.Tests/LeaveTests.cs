/*
 * Checks the leave, meeting, attendance and muster endpoints end to end over HTTP, against one
 * random past month fixed for the whole run. Every date used is an offset from that month's first
 * Monday or second Saturday, so expected cells and columns can be derived without knowing the
 * month. A lazily built Month creates two users and their records through the API, plus one direct
 * SQL update for deductions. Each fact reads those records back through a different endpoint and
 * compares them with the figures set up. The small helpers wrap the API calls and assert success
 * at each step, so a failed setup stops at the call that failed.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Microsoft.ApplicationBlocks.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneDex.Tests
{
    /// <summary>
    /// Leave, meetings, attendance and the muster (api/manageLeave, api/handShake), on masters made through the API
    /// in a random past month: user A (deductions apply) and B of a non-admin team
    /// </summary>
    public class LeaveTests
    {
        /// <summary>
        /// One Random serves both the month and the optional holiday's day; being static, the month
        /// is drawn once per run and shared by every fact here.
        /// </summary>
        private static readonly Random rnd = new Random();
        /// <summary>
        /// Next's upper bounds are exclusive, so years run 2001–2019 and months 1–12; starting on
        /// the 1st keeps the later offsets inside the month.
        /// </summary>
        static readonly DateTime first = new DateTime(rnd.Next(2001, 2020), rnd.Next(1, 13), 1);
        /// <summary>
        /// The financial year starts in April: February 2010 gives 2009, May 2010 gives 2010.
        /// </summary>
        static readonly int fyStart = first.Month > 3 ? first.Year : first.Year - 1;
        /// <summary>
        /// For fyStart 2009 this is "2009-10".
        /// </summary>
        static readonly string fy = fyStart + "-" + (fyStart + 1).ToString().Substring(2);
        /// <summary>
        /// Days from the 1st to the first Monday: a Sunday start gives 1, a Monday start 0, a
        /// Tuesday start 6. mon1 thus falls on day 1–7, and mon1+14 stays within the month.
        /// </summary>
        static readonly DateTime mon1 = first.AddDays((8 - (int)first.DayOfWeek) % 7);
        /// <summary>
        /// Days to the first Saturday plus one week: a Saturday start gives day 8, a Sunday start
        /// day 14. So sat2 is mon1+12 when the month starts on Sunday or Monday, and mon1+5
        /// otherwise.
        /// </summary>
        static readonly DateTime sat2 = first.AddDays(((int)DayOfWeek.Saturday - (int)first.DayOfWeek + 7) % 7 + 7);
        /// <summary>
        /// Lazy puts off the API setup until the first fact reads data.Value, then builds it once
        /// for all later facts.
        /// </summary>
        static readonly Lazy<Month> data = new Lazy<Month>(() => new Month());

        static string D(DateTime d) { return d.ToString("yyyy-MM-dd"); }

        /// <summary>
        /// The filter travels as base64 JSON in trackingId. The where text is pasted in as a SQL
        /// fragment, so callers quote their own values.
        /// </summary>
        static JArray Master(string route, string where)
        {
            return (JArray)Api.GetTracked("api/masters/" + route + "/get", JsonConvert.SerializeObject(new { whereClause = where, orderBy = "", loadAllData = false })).Json;
        }

        /// <summary>
        /// The new id is looked up by fullName; Single fails unless exactly one user has it, which
        /// Api.Unique's random suffix provides.
        /// </summary>
        static long NewUser(string name, string team)
        {
            Assert.Equal(200, Api.Post("api/masters/user/Save", new { fullName = name, username = name, emailId = name + "@leave.example", passwords = "pw",
                roleId = 2, loginActive = true, teamType = team, isEsslDeductionApplicable = true, joiningDate = "2000-01-01", dobDate = "1990-01-01" }).statusCode);
            return (long)Master("user", " where fullName='" + name + "'").Single()["userId"];
        }

        /// <summary>
        /// The days sent may be replaced by the server (see LeaveDaysFollowTheRules). Save answers
        /// no id, so the newest application is taken as the highest applicationId in the user's
        /// list for fy.
        /// </summary>
        static int SaveLeave(long userId, int type, DateTime from, DateTime to, decimal days, decimal deduction = 0)
        {
            Reply r = Api.Post("api/manageLeave/leaveapp/Save", new { applicationId = 0, userId, finYear = fy, leaveTypeId = type, fromDate = D(from), toDate = D(to),
                fromDayType = "Full", toDayType = "Full", reason = "test", totalLeaveTakenDays = days, deductionInput = deduction });
            Assert.Equal("Saved Successfully", r.displayMsg);
            return Leaves(userId).Max(x => (int)x["applicationId"]);
        }

        /// <summary>
        /// An empty status lists applications of every status.
        /// </summary>
        static JArray Leaves(long userId)
        {
            return (JArray)Api.Post("api/manageLeave/leaveapp/Get", new { finYear = fy, userId, applicationStatus = "" }).Json;
        }

        static void SetStatus(int id, long userId, string status)
        {
            Assert.Equal(200, Api.Post("api/manageLeave/leaveapp/UpdateStatus", new { applicationId = id, applicationStatus = status, userId }).statusCode);
        }

        /// <summary>
        /// The month's data: a holiday (first Thursday), A's approved EL (first Monday to Wednesday), a meeting of A and B (first Friday),
        /// timesheets of the second Monday (A, B) and Tuesday (A, B), A's manual eSSL times on the second Monday, deductions on the second Tuesday, B's GL leave
        /// </summary>
        class Month
        {
            /// <summary>
            /// Random suffixes keep names unique across runs on the same database, which NewUser's
            /// lookup and the muster's filter by name need.
            /// </summary>
            public string nameA = Api.Unique("lvA"), nameB = Api.Unique("lvB");
            public long a, b;

            /// <summary>
            /// Offsets from mon1: +0..+2 A's EL, +3 the holiday, +4 the meeting, +7 and +8 the
            /// second Monday and Tuesday, +9 B's GL.
            /// </summary>
            public Month()
            {
                a = NewUser(nameA, "Audit Team");
                b = NewUser(nameB, "Audit Team");
                Assert.Equal(200, Api.Post("api/masters/holiday/Save", new { names = Api.Unique("hol"), holidayDate = D(mon1.AddDays(3)), finYear = fy, holidayType = "Holiday" }).statusCode);
                string gl = Api.Unique("General ");
                Assert.Equal(200, Api.Post("api/masters/leaveType/Save", new { names = gl, code = "GL" }).statusCode);
                // The new type's id is found by its unique name and used for B's leave below.
                int glId = (int)Master("leaveType", " where names='" + gl + "'").Single()["id"];

                // Sent with 0 days; the allocation fact still expects 2.5 taken, so the server
                // works the days out itself.
                SetStatus(SaveLeave(a, 1, mon1, mon1.AddDays(2), 0), a, "Approved");
                SaveLeave(b, glId, mon1.AddDays(9), mon1.AddDays(9), 1);
                Assert.Equal("Saved Successfully", Api.Post("api/manageLeave/manageMetting/Save", new { fromDate = D(mon1.AddDays(4)), toDate = D(mon1.AddDays(4)),
                    isAllDay = false, fromTime = "10:00:00", toTime = "11:30:00", meetingNote = "review", userIds = a + "," + b, mlocation = "Office", groupId = "" }).displayMsg);
                // Timesheet rows are matched to users by employeeName, so they carry the unique
                // names.
                Assert.Equal(200, Api.Post("api/handShake/importTS/Save", new[] {
                    new { employeeName = nameA, logDate = D(mon1.AddDays(7)), totalTime = "07:30" },
                    new { employeeName = nameA, logDate = D(mon1.AddDays(8)), totalTime = "06:00" },
                    new { employeeName = nameB, logDate = D(mon1.AddDays(7)), totalTime = "04:30" },
                    new { employeeName = nameB, logDate = D(mon1.AddDays(8)), totalTime = "03:00" } }).statusCode);
                // Only A's second Monday gets manual eSSL times; the muster and the Excel report
                // expect 09:30, 18:45 and 09:15 there.
                Assert.Equal(200, Api.Post("api/handShake/importTS/saveManageAttendance", new { logDate = D(mon1.AddDays(7)), userId = a, esslManulAdjust = true,
                    esslManualFromTime = "09:30:00", esslManualToTime = "18:45:00", esslManualTotalTime = "09:15:00", esslManualAdjustReason = "card" }).statusCode);
                // the day's deductions are set by the eSSL/timesheet runs (DALEmailActivity, DALHandShake): here set as those runs store them
                SqlHelper.ExecuteNonQuery(new Project.Data.DAL.DALCommon().GetConectionString(), System.Data.CommandType.Text,
                    "UPDATE tranEsslTimesheetData SET esslLateMarkDeduction = 0.5, tsLeaveDeduction = 0.25 WHERE userId = " + a + " AND logDate = '" + D(mon1.AddDays(8)) + "'");
            }
        }

        /// <summary>
        /// The expected 10 − 2.5 = 7.5: the 2.5 is A's approved EL from mon1 to mon1+2, a two-day
        /// span plus half a day. Leave type 1 answers the code EL.
        /// </summary>
        [Fact]
        public void AllocationAnswersTakenAndBalanceOfApprovedLeaves()
        {
            long a = data.Value.a;
            Assert.Equal(200, Api.Post("api/manageLeave/leaveAllocation/Save", new[] { new { userId = a, finYear = fy, leaveTypeId = "1", allocatedLeaves = 10 } }).statusCode);
            JToken row = ((JArray)Api.Post("api/manageLeave/leaveAllocation/Get", new { finYear = fy, leaveTypeId = "1", userId = a }).Json).Single();
            Assert.Equal(new[] { 10m, 2.5m, 7.5m }, new[] { (decimal)row["allocatedLeaves"], (decimal)row["leaveTakenDays"], (decimal)row["leaveBalance"] });
            Assert.Equal("EL", (string)row["leaveCode"]);
        }

        [Fact]
        public void LeaveApplicationIsListedChangesStatusAndAnswersEdit()
        {
            long b = data.Value.b;
            // Type 2 is listed as SL. mon1+14 is the third Monday, a day no other fact reads for
            // B.
            int id = SaveLeave(b, 2, mon1.AddDays(14), mon1.AddDays(14), 1);
            JToken listed = Leaves(b).Single(x => (int)x["applicationId"] == id);
            Assert.Equal(new[] { "Pending", "SL", data.Value.nameB }, new[] { (string)listed["applicationStatus"], (string)listed["leaveType"], (string)listed["employeeName"] });
            SetStatus(id, b, "Rejected");
            // edit takes the bare id as its trackingId.
            JToken edit = Api.GetTracked("api/manageLeave/leaveapp/edit", id.ToString()).Json;
            Assert.Equal("Rejected", (string)edit["applicationStatus"]);
            Assert.Equal(D(mon1.AddDays(14)), ((DateTime)edit["fromDate"]).ToString("yyyy-MM-dd"));
            // int.MaxValue is an id no application has, which draws the 404 answer.
            Reply missing = Api.Post("api/manageLeave/leaveapp/UpdateStatus", new { applicationId = int.MaxValue, applicationStatus = "Approved", userId = b });
            Assert.Equal(new object[] { 404, "Leave application not found" }, new object[] { missing.statusCode, missing.displayMsg });
        }

        /// <summary>
        /// Non-admin team: EL adds half a day and SL two days to the span unless the second Saturday is in range; TD takes deductionInput;
        /// the admin team keeps the days sent
        /// </summary>
        [Fact]
        public void LeaveDaysFollowTheRules()
        {
            long r = NewUser(Api.Unique("lvR"), "Audit Team"), adm = NewUser(Api.Unique("lvAdm"), "Admin Team");
            // Each call sends 9 days and 0.75 as deductionInput, then reads back the total stored,
            // so a 9 in the result means the server kept what was sent.
            Func<long, int, DateTime, DateTime, decimal, decimal> days = (u, type, from, to, sent) =>
            {
                int id = SaveLeave(u, type, from, to, sent, 0.75m);
                return (decimal)Leaves(u).Single(x => (int)x["applicationId"] == id)["totalLeaveTakenDays"];
            };
            // mon1..mon1+2 never holds the second Saturday (mon1+5 or +12): a two-day span plus
            // 0.5 gives 2.5.
            Assert.Equal(2.5m, days(r, 1, mon1, mon1.AddDays(2), 9));
            // sat2−1..sat2+2 holds the second Saturday, so the 9 sent is kept.
            Assert.Equal(9m, days(r, 1, sat2.AddDays(-1), sat2.AddDays(2), 9));
            // SL: a one-day span plus 2 gives 3.
            Assert.Equal(3m, days(r, 2, mon1, mon1.AddDays(1), 9));
            Assert.Equal(9m, days(r, 2, sat2, sat2.AddDays(1), 9));
            // Type 7 drops the 9 and stores the 0.75 deduction.
            Assert.Equal(0.75m, days(r, 7, mon1, mon1, 9));
            Assert.Equal(9m, days(adm, 1, mon1, mon1.AddDays(2), 9));
        }

        [Fact]
        public void MeetingOfTwoUsersIsAnswered()
        {
            Month m = data.Value;
            // trackingId is "userId;from;to" covering the whole month; Single requires that A's
            // one meeting is all that comes back.
            JArray found = (JArray)Api.GetTracked("api/manageLeave/manageMetting/get", m.a + ";" + D(first) + ";" + D(first.AddMonths(1).AddDays(-1))).Json;
            JToken meeting = found.Single();
            Assert.Equal(new[] { m.a + "," + m.b, m.nameA + ", " + m.nameB, "10:00 - 11:30", "review" },
                new[] { (string)meeting["userIds"], (string)meeting["employeeName"], (string)meeting["meetingTime"], (string)meeting["meetingNote"] });
        }

        [Fact]
        public void ImportedTimesheetIsAnsweredAndAdjusted()
        {
            Month m = data.Value;
            JArray list = (JArray)Api.Post("api/handShake/importTS/manageAttendanceList", new { Year = first.Year.ToString(), month = first.Month, userId = m.b }).Json;
            Assert.Equal("04:30:00", (string)list.Single(x => (DateTime)x["logDate"] == mon1.AddDays(7))["tsTotalTime"]);
            // One day's row comes back, with its times given to the second.
            JToken day = Api.Post("api/handShake/importTS/manageAttendance", new { logDate = D(mon1.AddDays(7)), userId = m.a }).Json;
            Assert.Equal(new[] { "07:30:00", "09:30:00", "09:15:00" }, new[] { (string)day["tsTotalTime"], (string)day["esslManualFromTime"], (string)day["esslManualTotalTime"] });

            // B's second Tuesday is not read by the muster fact, so changing it here leaves that
            // fact's figures alone. The imported 03:00 stays next to the manual 08:00, and the
            // flag reads "True" once cast to string.
            Assert.Equal(200, Api.Post("api/handShake/importTS/saveManageAttendance", new { logDate = D(mon1.AddDays(8)), userId = m.b, tsManualAdjust = true,
                tsManulTime = "08:00:00", tsManualAdjustReason = "missed" }).statusCode);
            day = Api.Post("api/handShake/importTS/manageAttendance", new { logDate = D(mon1.AddDays(8)), userId = m.b }).Json;
            Assert.Equal(new[] { "03:00:00", "08:00:00", "True" }, new[] { (string)day["tsTotalTime"], (string)day["tsManulTime"], (string)day["tsManualAdjust"] });
        }

        /// <summary>
        /// The answer is a lookup over one employee's rows; DateTime.MinValue selects the total
        /// row.
        /// </summary>
        static Func<DateTime, JToken> Muster(string reportType, string name)
        {
            string filter = JsonConvert.SerializeObject(new { reportType, month = first.Month, year = first.Year, totalDays = DateTime.DaysInMonth(first.Year, first.Month) });
            Reply reply = Api.GetTracked("api/manageLeave/muster/get", filter);
            Assert.Equal(200, reply.statusCode);
            JToken[] rows = reply.Json.Where(x => (string)x["employeeName"] == name).ToArray();
            // One row per day plus a total row with singleDate 0: a 30-day month gives 31 rows.
            Assert.Equal(DateTime.DaysInMonth(first.Year, first.Month) + 1, rows.Length);
            return d => rows.Single(x => (int)x["singleDate"] == (d == DateTime.MinValue ? 0 : d.Day));
        }

        [Fact]
        public void MusterAnswersEachReportType()
        {
            Month m = data.Value;
            // total selects the total row; el is mon1, holiday the first Thursday, adjusted A's
            // manual eSSL day, deducted the day of the SQL-set deductions.
            DateTime total = DateTime.MinValue, el = mon1, holiday = mon1.AddDays(3), adjusted = mon1.AddDays(7), deducted = mon1.AddDays(8);

            var a = Muster("Daily IN/OUT", m.nameA);
            Assert.Equal("EL", (string)a(el)["displayText"]);
            Assert.Equal("<div>09:30</div><div>18:45</div><div>09:15</div>", (string)a(adjusted)["displayText"]);
            Assert.Equal("border:1px solid #bcbcbc;", (string)a(adjusted)["style"]);
            Assert.Equal("background-color:lightGreen;border:1px solid #bcbcbc;", (string)a(holiday)["style"]);

            a = Muster("Daily Total Time", m.nameA);
            Assert.Equal("09:15", (string)a(adjusted)["displayText"]);
            // The month total equals A's only eSSL day, 09:15, shown without a leading zero.
            Assert.Equal("9:15", (string)a(total)["displayText"]);

            a = Muster("Timesheet", m.nameA);
            var b = Muster("Timesheet", m.nameB);
            Assert.Equal(new[] { "07:30", "06:00" }, new[] { (string)a(adjusted)["displayText"], (string)a(deducted)["displayText"] });
            // B's 04:30 is coloured red while A's 07:30 is not.
            Assert.DoesNotContain("red", (string)a(adjusted)["style"]);
            Assert.Equal("border:1px solid #bcbcbc;color:red;", (string)b(adjusted)["style"]);

            a = Muster("Attendance", m.nameA);
            Assert.Equal("<div style='color:blue;'>EL</div>", (string)a(el)["displayText"]);
            // 0.25 is the timesheet deduction and 0.50 the late mark from the SQL update; the
            // total row's 0.75 is their sum.
            Assert.Equal("<div style='color:red;font-weight:600;'>0.25</div><div style='color:red;'>0.50</div>", (string)a(deducted)["displayText"]);
            Assert.Equal("0.75", (string)a(total)["displayText"]);

            a = Muster("ALL", m.nameA);
            b = Muster("ALL", m.nameB);
            Assert.Contains("<div>MTL</div>", (string)a(mon1.AddDays(4))["displayText"]);
            Assert.Contains("<div>GL</div>", (string)b(mon1.AddDays(9))["displayText"]);
            Assert.Contains("<div>07:30</div>", (string)a(adjusted)["displayText"]);
            // sat2−7 is the first Saturday, which is coloured yellow; the second Saturday is not.
            Assert.Contains("background-color:yellow;", (string)a(sat2.AddDays(-7))["style"]);
            Assert.DoesNotContain("yellow", (string)a(sat2)["style"]);
            Assert.Contains("lightGreen", (string)a(holiday)["style"]);
        }

        [Fact]
        public void EsslAnswersTheUsersDeductions()
        {
            // trackingId is "userId,fyStart,fyStart+1" for the month's financial year; the values
            // are those the Month's SQL update stored, with early-going left at 0.
            JToken d = Api.GetTracked("api/manageLeave/muster/getEssl", data.Value.a + "," + fyStart + "," + (fyStart + 1)).Json;
            Assert.Equal(new[] { 0.5m, 0.25m, 0m }, new[] { (decimal)d["esslLateMarkDeduction"], (decimal)d["tsLeaveDeduction"], (decimal)d["esslEarlyGoiningDeduction"] });
        }

        [Fact]
        public void CustomEsslReportWritesASheetPerMonth()
        {
            Month m = data.Value;
            // The last day of the following month, so the report spans two months and two sheets.
            DateTime last = first.AddMonths(2).AddDays(-1);
            // Next(28) adds 0–27 days to the 1st of the next month, which stays within that month.
            DateTime optional = first.AddMonths(1).AddDays(rnd.Next(28));
            // The next month may open a new financial year: for a March start the April date gives
            // "2010-11" while fy is "2009-10".
            int optionalFy = optional.Month > 3 ? optional.Year : optional.Year - 1;
            Assert.Equal(200, Api.Post("api/masters/holiday/Save", new { names = Api.Unique("opt"), holidayDate = D(optional),
                finYear = optionalFy + "-" + (optionalFy + 1).ToString().Substring(2), holidayType = "Optional Holiday" }).statusCode);
            Reply reply = Api.GetTracked("api/manageLeave/muster/customEsslReport",
                JsonConvert.SerializeObject(new { fromDate = D(first), toDate = D(last), teamIds = m.a + "," + m.b, teamType = "" }));
            // The url is a path under src/DorneDex, which Api.Root finds above the test binaries.
            string url = (string)reply.Json["url"];
            Assert.EndsWith(".xlsx", url);
            using (var book = new XLWorkbook(Path.Combine(Api.Root(), "src/DorneDex") + url))
            {
                // "yyy" prints a four-digit year in full.
                Assert.Equal(new[] { first.ToString("MMMM yyy"), first.AddMonths(1).ToString("MMMM yyy") }, book.Worksheets.Select(s => s.Name).ToArray());
                IXLWorksheet sheet = book.Worksheet(1);
                // Column 1 holds the name, so day d sits in column d+1: mon1.Day+5 is the meeting
                // day, +8 the second Monday, +10 the second Wednesday.
                IXLRow row = sheet.RowsUsed().Single(r => r.Cell(1).GetString() == m.nameA);
                Assert.Contains("EL", row.Cell(mon1.Day + 1).GetString());
                Assert.Contains("MTL", row.Cell(mon1.Day + 5).GetString());
                Assert.Contains("07:30", row.Cell(mon1.Day + 8).GetString());
                Assert.Contains("ATTD", row.Cell(mon1.Day + 10).GetString());
                IXLRow header = book.Worksheet(2).RowsUsed().Single(r => r.Cell(1).GetString() == "Emlployee Name");
                // For an optional holiday on a 5th that falls on a Wednesday, the header reads
                // "5-Wed**".
                Assert.Equal(optional.ToString("d-ddd") + "**", header.Cell(optional.Day + 1).GetString());
            }
        }
    }
}
