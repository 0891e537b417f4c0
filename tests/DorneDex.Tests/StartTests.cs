/*
 * Checks behaviour set up at start-up and shared helpers: the CORS preflight, a guarded route
 * called without a token, token encryption, Base64 response content, reopening a database
 * connection, number-to-words conversion and the second-Saturday date helper.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Project.Models.Functions;
using Project.Models.Model;
using Xunit;

namespace DorneDex.Tests
{
    public class StartTests
    {
        [Fact]
        public void CorsPreflightAllowsOnlyTheConfiguredOrigins()
        {
            var allowed = new HttpRequestMessage(HttpMethod.Options, Api.BaseUrl + "api/masters/client/get");
            allowed.Headers.Add("Origin", "http://localhost:4200");
            allowed.Headers.Add("Access-Control-Request-Method", "GET");
            HttpResponseMessage ok = new HttpClient().SendAsync(allowed).Result;
            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            // The allowed origin is echoed back in Access-Control-Allow-Origin.
            Assert.Contains("http://localhost:4200", ok.Headers.GetValues("Access-Control-Allow-Origin"));

            var other = new HttpRequestMessage(HttpMethod.Options, Api.BaseUrl + "api/masters/client/get");
            other.Headers.Add("Origin", "http://other.example");
            other.Headers.Add("Access-Control-Request-Method", "GET");
            HttpResponseMessage refused = new HttpClient().SendAsync(other).Result;
            // For an origin outside the allowed list the preflight carries no allow-origin header,
            // whatever the status code.
            Assert.False(refused.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void GuardedRouteWithoutTokenAnswersEmptyDetails()
        {
            // The empty third argument sends the request without a token. The route answers with a
            // default reply: status 0 and null content.
            Reply reply = Api.GetTracked("api/masters/client/get", "{\"orderBy\":\"names asc\",\"whereClause\":\"\"}", "");
            Assert.Equal(0, reply.statusCode);
            Assert.Null(reply.content);
        }

        [Fact]
        public void TokenRoundTripsThroughEncryption()
        {
            string json = "{\"userId\":1,\"roleId\":1}";
            string token = AppSettingsGet.encrypt(json);
            Assert.NotEqual(json, token);
            // The token must differ from the JSON and decrypt back to exactly the same text.
            Assert.Equal(json, AppSettingsGet.Decrypt(token));
        }

        [Fact]
        public void ResponseContentReadsBackAndAConnectionOpensTwice()
        {
            // content holds Base64 text, and responseContent decodes it, so "[1]" survives the
            // round trip.
            var reply = JsonConvert.DeserializeObject<ResponseErrorDetails>("{\"statusCode\":200,\"content\":\"" + "[1]".ToBase64() + "\"}");
            Assert.Equal("[1]", reply.responseContent);
            var common = new Project.Data.DAL.DALCommon();
            // Opening and closing twice on one DALCommon shows that a closed connection can be
            // opened again.
            common.openConnection().Close();
            common.openConnection().Close();
        }

        [Fact]
        public void NumbersBecomeWordsTheWayCallersJoinThem()
        {
            // NumberToWords and ConvertNumbertoWords leave a trailing space for callers to join
            // onto. ConvertNumbertoWords uses lakhs, so 150000 reads One Lakh Fifty Thousand. The
            // single-digit form has no trailing space.
            Assert.Equal("One Thousand Two Hundred Thirty Four ", 1234.NumberToWords());
            Assert.Equal("One Lakh Fifty Thousand ", ExtensionFunctions.ConvertNumbertoWords(150000));
            Assert.Equal("Three", 3.ConvertSingleNumberToWords());
        }

        [Fact]
        public void SecondSaturdayOfTheMonth()
        {
            // June 2024 starts on a Saturday, so the second Saturday is the 8th. March 2024 starts
            // on a Friday, so its Saturdays are the 2nd and the 9th.
            Assert.Equal(new System.DateTime(2024, 6, 8), new CommonFunctions().GetSecondSatruday(6, 2024));
            Assert.Equal(new System.DateTime(2024, 3, 9), new CommonFunctions().GetSecondSatruday(3, 2024));
        }
    }
}
