/*
 * Exercises each master's save, get and delete endpoints through the HTTP helper Api, and reads
 * several masters directly through DALGetMasters. The master tests hand SaveGetDelete a body
 * builder and a list of rejected bodies. SaveGetDelete then saves two rows, renames one by
 * resending it with its id, checks that each duplicate body is refused with the expected message,
 * and deletes a row. Every row name starts with a tag that is unique to the call, so the like
 * filter in each get sees only that call's rows. The static day is shared by the holiday bodies
 * and the direct holiday read.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Project.Data.DAL;
using Project.Models.Functions;
using Project.Models.Model;
using Project.Models.Model.Masters;
using Xunit;

namespace DorneDex.Tests
{
    public class MastersTests
    {
        /// <summary>
        /// A far-future date moved forward by a random multiple of ten days, from 2200-01-01 up to
        /// 199,990 days later. For example, Next returning 3 gives 2200-01-31. The holiday save
        /// refuses a second holiday on the same date, so a date that changes from run to run keeps
        /// rows left by earlier runs from clashing.
        /// </summary>
        private static readonly DateTime day = new DateTime(2200, 1, 1).AddDays(new Random().Next(20000) * 10);

        /// <summary>
        /// The login name and email are both built from the name, so sending the same name twice
        /// gives the duplicate email the Users test expects. active feeds loginActive and defaults
        /// to true.
        /// </summary>
        public static object UserBody(string name, bool active = true)
        {
            return new { fullName = name, username = name, emailId = name + "@user.example", passwords = "pw1", roleId = 2, loginActive = active,
                loginDetailsAdded = true, gender = "Female", teamType = "Audit Team", dobDate = "1990-01-01" };
        }

        private static object HolidayBody(string name)
        {
            // The date comes from the name's last letter. tag+"a" falls on day, "b" on day+1 and
            // "c" on day+2, so the rejected body built from tag+"b" reuses the date of the saved
            // "b" row.
            return new { names = name, holidayDate = day.AddDays(name[name.Length - 1] - 'a'), finYear = "2099-00", holidayType = "Holiday" };
        }

        private static JArray Get(string route, string where, string order)
        {
            // loadAllData is false. The reply's Json is cast to JArray, so a non-array answer
            // throws here.
            return (JArray)Api.GetTracked("api/masters/" + route + "/get", JsonConvert.SerializeObject(new { whereClause = where, orderBy = order, loadAllData = false })).Json;
        }

        /// <summary>
        /// Save adds two rows and changes one, get narrows (whereClause) and orders (orderBy), each taken key answers its message,
        /// delete removes one from the next get
        /// </summary>
        private static void SaveGetDelete(string route, string tranName, string idCol, string nameCol, Func<string, object> make,
            params Tuple<Func<string, object>, string>[] taken)
        {
            // The where text matches every name that starts with the tag, so one filter finds all
            // rows saved under this call.
            string tag = Api.Unique("t"), save = "api/masters/" + route + "/Save", where = " where " + nameCol + " like '" + tag + "%'";
            // Keeps only the letter after the tag, e.g. tag+"b" gives "b", so row order can be
            // compared as short arrays. It requires the stored name to begin with the tag.
            Func<JArray, string[]> names = rows => rows.Select(r => ((string)r[nameCol]).Substring(tag.Length, 1)).ToArray();
            foreach (string n in new[] { "a", "b" })
                Assert.Equal("Saved Successfully", Api.Post(save, make(tag + n)).displayMsg);
            JArray found = Get(route, where, nameCol + " desc");
            Assert.Equal(new[] { "b", "a" }, names(found));

            JObject changed = JObject.FromObject(make(tag + "c"));
            // Under the descending order found[1] is the "a" row, so this save renames "a" to "c"
            // rather than adding a third row.
            changed[idCol] = found[1][idCol];
            Assert.Equal(200, Api.Post(save, changed).statusCode);
            // Each rejected body is built from tag+"b", a name or key that is already saved. The
            // reply must carry exactly that body's message.
            foreach (var t in taken)
                Assert.Equal(t.Item2, Api.Post(save, t.Item1(tag + "b")).displayMsg);
            // After the rename and the refused duplicates, the ascending order is b, c, which
            // shows that no refused body was stored.
            found = Get(route, where, nameCol + " asc");
            Assert.Equal(new[] { "b", "c" }, names(found));

            // found[0] is the "b" row. After the delete, the following get must hold only "c".
            Reply deleted = Api.GetTracked("api/masters/delete", JsonConvert.SerializeObject(new { tranName, id = found[0][idCol] }));
            Assert.Equal(200, deleted.statusCode);
            Assert.Equal(new[] { "c" }, names(Get(route, where, nameCol + " asc")));
        }

        private static Tuple<Func<string, object>, string> Taken(Func<string, object> body, string message)
        {
            return Tuple.Create(body, message);
        }

        [Fact]
        public void InvoiceTypes()
        {
            Func<string, object> make = n => new { names = n, typeFor = "Invoice" };
            SaveGetDelete("invoiceType", "invoiceMaster", "id", "names", make, Taken(make, "Invoice Type already exists, please try with other Invoice Type"));
        }

        [Fact]
        public void EmailAccounts()
        {
            Func<string, object> make = n => new { emailId = n + "@mail.example", passwords = "x", host = "127.0.0.1", sendingPort = "2525", isActive = true };
            SaveGetDelete("emailAccount", "emailAccountMaster", "id", "emailId", make, Taken(make, "Email Id already exists, please try with other Email Id"));
        }

        [Fact]
        public void Clients()
        {
            Func<string, object> make = n => new { names = n, addresss = "1 Main Road", emailIds = "c@client.example", giftCityAddress = "Gift City" };
            SaveGetDelete("client", "clientMaster", "id", "names", make, Taken(make, "Client Name already exists, please try with other Client Name"));
        }

        [Fact]
        public void Partners()
        {
            Func<string, string, object> make = (n, code) => new { names = n, code, designation = "Partner", emailIds = "p@firm.example", displayDesignation = "Partner" };
            // The code is the name without its first character, so each saved row gets its own
            // code. The first rejected body reuses the "b" name with a fresh code, which tests the
            // name check. The second adds "z" to the name but keeps b's code, which tests the code
            // check.
            SaveGetDelete("partner", "partnerMaster", "id", "names", n => make(n, n.Substring(1)),
                Taken(n => make(n, Api.Unique("Z")), "Name already exists, please try with other Name"),
                Taken(n => make(n + "z", n.Substring(1)), "Partner prefix already exists, please try with other Partner prefix"));
        }

        [Fact]
        public void Currencies()
        {
            Func<string, string, object> make = (n, code) => new { names = n, code, symbol = "$" };
            SaveGetDelete("currency", "currencyMaster", "id", "names", n => make(n, n.Substring(1)),
                Taken(n => make(n, Api.Unique("Z")), "Name already exists, please try with other Name"),
                Taken(n => make(n + "z", n.Substring(1)), "Currency Code already exists, please try with other Currency Code"));
        }

        [Fact]
        public void Users()
        {
            // The rejected body is identical to the saved "b" user, and the expected answer is the
            // shorter duplicate-email message.
            SaveGetDelete("user", "userMaster", "userId", "fullName", n => UserBody(n), Taken(n => UserBody(n), "Email Id already exists"));
        }

        [Fact]
        public void InputFormats()
        {
            Func<string, object> make = n => new { names = n, textInput = "<p>@@ClientName</p>" };
            SaveGetDelete("format", "formatMaster", "id", "names", make, Taken(make, "Input Format already exists, please try with other Input Format"));
        }

        [Fact]
        public void LeaveTypes()
        {
            Func<string, object> make = n => new { names = n, code = "X" };
            SaveGetDelete("leaveType", "leaveTypeMaster", "id", "names", make, Taken(make, "Leave Type already exists, please try with other leave type"));
        }

        [Fact]
        public void HolidaysOneADay()
        {
            // HolidayBody gives tag+"b" the same date as the saved "b" row, so the refusal
            // concerns the date.
            SaveGetDelete("holiday", "holidayMaster", "id", "names", HolidayBody, Taken(HolidayBody, "Holiday already exists on this date, please try with other date"));
        }

        [Fact]
        public void EveryNameOfAMasterGivesItsRows()
        {
            var dal = new DALGetMasters(new tokenDetails());
            foreach (string n in new[] { "userMaster", "USESTP", "MSTUser", "User" })
                Assert.Equal("admin", dal.GetMastersList<User>(n, "{\"orderBy\":\"\",\"whereClause\":\" where userId=1\"}".ToBase64()).Single().username);
            foreach (string n in new[] { "emailAccMaster", "EMLACC", "MSTEmailAccount" })
                Assert.Contains(dal.GetMastersList<MSTEmailAccount>(n, "{\"orderBy\":\"emailId asc\",\"whereClause\":\"\"}".ToBase64()), e => e.isDefault && e.host == "127.0.0.1");

            string name = Api.Unique("h") + "a", when = day.AddDays(5).ToString("yyyy-MM-dd");
            // The holiday is dated five days after day, so it stays clear of the dates used by the
            // SaveGetDelete holiday rows.
            Api.Post("api/masters/holiday/Save", new { names = name, holidayDate = when, finYear = "2099-00", holidayType = "Holiday" });
            // The filter keeps rows with the 2099-00 year whose month and year, through datepart,
            // match the saved date. The new holiday is looked up by name among those rows.
            string filter = "{\"orderBy\":\"holidayDate asc\",\"whereClause\":\" where finYear='2099-00' and datepart(mm,holidayDate)=" + day.AddDays(5).Month
                + " and datepart(year,holidayDate)=" + day.AddDays(5).Year + "\"}";
            foreach (string n in new[] { "holidayMaster", "HOLDTY", "MSTHoliday" })
                Assert.Contains(dal.GetMastersList<MSTHoliday>(n, filter.ToBase64()), h => h.names == name);
        }

        [Fact]
        public void OtherMastersListTeamMembersAndRoles()
        {
            // getOtherMasters takes the list name as its body. Id 1 must be Administrator among
            // team members and Admin among roles.
            Assert.Contains(Api.GetTracked("api/masters/getOtherMasters", "TeamMembers").Json, m => (int)m["id"] == 1 && (string)m["names"] == "Administrator");
            Assert.Contains(Api.GetTracked("api/masters/getOtherMasters", "Roles").Json, m => (int)m["id"] == 1 && (string)m["names"] == "Admin");
        }
    }
}
