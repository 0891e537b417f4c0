using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorneDex.Tests
{
    public class AccountTests
    {
        private static string NewUser(bool active)
        {
            string name = Api.Unique("u");
            Assert.Equal("Saved Successfully", Api.Post("api/masters/user/Save", MastersTests.UserBody(name, active)).displayMsg);
            return name;
        }

        [Fact]
        public void LoginAnswersATokenOnlyForTheRightPassword()
        {
            Assert.NotNull(Api.Login(Api.AdminUser, Api.AdminPassword));
            Reply wrong = Api.GetTracked("api/account/authenticate", "admin,Admin@123,127.0.0.1", "");
            Assert.False((bool)wrong.Json["status"]);
            Assert.Equal("Invalid username or password", wrong.displayMsg);
            Assert.Null(wrong.Json["trackingId"]);
        }

        [Fact]
        public void RightsLoginHistoryAndUserEdit()
        {
            var r = new Random();
            string ip = "10." + r.Next(255) + "." + r.Next(255) + "." + r.Next(255);
            string token = (string)Api.GetTracked("api/account/authenticate", "admin,admin@123," + ip, "").Json["trackingId"];

            JToken rights = Api.Get("api/account/getRights", token).Json;
            Assert.Equal("Administrator", (string)rights["fullName"]);
            Assert.Equal("Admin", (string)rights["roleName"]);
            Assert.Contains(rights["menuDetails"], m => (string)m["subMenuName"] == "User" && (string)m["menuName"] == "Masters");

            JToken history = Api.Get("api/account/getLoginsHistory", token).Json;
            Assert.Contains(history, h => (string)h["ipAddress"] == ip && DateTime.Now - DateTime.Parse((string)h["loginDate"]) < TimeSpan.FromMinutes(5));

            Assert.Equal("admin", (string)Api.GetTracked("api/account/getUserEdit", "1", token).Json["username"]);

            // each call gives its connection back: fifty calls leave the database's sessions where they were
            Func<long> sessions = () => Convert.ToInt64(Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(new Project.Data.DAL.DALCommon().GetConectionString(),
                System.Data.CommandType.Text, "SELECT COUNT(*) FROM information_schema.PROCESSLIST"));
            long before = sessions();
            for (int i = 0; i < 50; i++)
                Api.Get("api/account/getLoginsHistory", token);
            Assert.InRange(sessions() - before, -50, 3);
        }

        [Fact]
        public void ChangePasswordNeedsTheRightOldOne()
        {
            string user = NewUser(true);
            string token = Api.Login(user, "pw1");
            Reply wrong = Api.GetTracked("api/account/changepass", "pwX,pw2", token);
            Assert.Equal("Old password is incorrect", wrong.displayMsg);
            Assert.NotNull(Api.Login(user, "pw1"));

            Assert.Equal(200, Api.GetTracked("api/account/changepass", "pw1,pw2", token).statusCode);
            Assert.NotNull(Api.Login(user, "pw2"));
            Assert.Null(Api.Login(user, "pw1"));

            // a new password may hold a comma
            Assert.Equal(200, Api.GetTracked("api/account/changepass", "pw2,pw,3", token).statusCode);
            Assert.NotNull(Api.Login(user, "pw,3"));
            Assert.Null(Api.Login(user, "pw"));
        }

        [Fact]
        public void OnlyActiveUndeletedUsersLogIn()
        {
            Assert.Null(Api.Login(NewUser(false), "pw1"));

            string user = NewUser(true);
            Assert.NotNull(Api.Login(user, "pw1"));
            var filter = new { whereClause = " where username='" + user + "'", orderBy = "" };
            long id = (long)Api.GetTracked("api/masters/user/get", JsonConvert.SerializeObject(filter)).Json.Single()["userId"];
            Api.GetTracked("api/masters/delete", JsonConvert.SerializeObject(new { tranName = "userMaster", id }));
            Assert.Null(Api.Login(user, "pw1"));
        }
    }
}
