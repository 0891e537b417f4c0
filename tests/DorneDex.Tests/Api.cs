using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorneDex.Tests
{
    /// <summary>
    /// An answer of the API: a ResponseErrorDetails with its content decoded
    /// </summary>
    public class Reply
    {
        public int statusCode;
        public string displayMsg;
        public string errorMsg;
        public string content;

        /// <summary>
        /// Parsed afresh on each read. It is null when the decoded content is null or empty, so
        /// check it before indexing into it.
        /// </summary>
        public JToken Json { get { return string.IsNullOrEmpty(content) ? null : JToken.Parse(content); } }

        public override string ToString()
        {
            return statusCode + " " + displayMsg + " " + errorMsg + " " + content;
        }
    }

    /// <summary>
    /// Calls the started program over HTTP as its users do (README's start command)
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Paths are appended with no separator, so this value must end with a slash.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("DORNEDEX_URL") ?? "http://127.0.0.1:8080/";
        public const string AdminUser = "admin";
        public const string AdminPassword = "admin@123";
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        private static string adminToken;

        static Api()
        {
            // requests at the same time go out at the same time, not two by two
            System.Net.ServicePointManager.DefaultConnectionLimit = 20;
        }

        public static string B64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The checkout's root folder: the first folder above the tests' binaries that holds src/DorneDex
        /// </summary>
        public static string Root()
        {
            string r = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory ends with a separator. Trimming it first makes GetDirectoryName step
            // up to the parent instead of returning the same folder. If no folder up to the root
            // holds src/DorneDex, r becomes null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(r, "src/DorneDex")))
                r = Path.GetDirectoryName(r.TrimEnd('/'));
            return r;
        }

        public static string Unique(string prefix)
        {
            // Eight hex digits of a new GUID, so names made by repeated runs against one database
            // do not collide.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// The token of a login, or null when it is refused
        /// </summary>
        public static string Login(string user, string password)
        {
            Reply reply = Get("api/account/authenticate?trackingId=" + Uri.EscapeDataString(B64(user + "," + password + ",127.0.0.1")), null);
            JToken json = reply.Json;
            return json != null && (bool)json["status"] ? (string)json["trackingId"] : null;
        }

        public static string AdminToken
        {
            // Cached after the first successful login. A refused login caches nothing and is tried
            // again on the next read.
            get { return adminToken ?? (adminToken = Login(AdminUser, AdminPassword)); }
        }

        public static HttpResponseMessage Send(HttpMethod method, string path, object body, string token)
        {
            var request = new HttpRequestMessage(method, BaseUrl + path);
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return client.SendAsync(request).Result;
        }

        private static Reply Read(HttpResponseMessage response)
        {
            string text = response.Content.ReadAsStringAsync().Result;
            Reply reply = JsonConvert.DeserializeObject<Reply>(text);
            // An empty body or a body of "null" deserializes to null. The exception keeps the
            // status and the raw text.
            if (reply == null)
                throw new Exception(response.StatusCode + ": " + text);
            // content arrives as base64 of UTF-8 text and is replaced by its decoded form.
            if (reply.content != null)
                reply.content = Encoding.UTF8.GetString(Convert.FromBase64String(reply.content));
            return reply;
        }

        /// <summary>
        /// GET path (with its query); token: the admin's unless given, "" for none
        /// </summary>
        public static Reply Get(string path, string token = "admin")
        {
            // "admin" picks the cached admin token and "" sends no Authorization header, so
            // neither can be passed as a literal token.
            return Read(Send(HttpMethod.Get, path, null, token == "admin" ? AdminToken : (token == "" ? null : token)));
        }

        /// <summary>
        /// GET route?trackingId=base64(plain)
        /// </summary>
        public static Reply GetTracked(string route, string plain, string token = "admin")
        {
            return Get(route + "?trackingId=" + Uri.EscapeDataString(B64(plain)), token);
        }

        public static Reply Post(string path, object body, string token = "admin")
        {
            return Read(Send(HttpMethod.Post, path, body, token == "admin" ? AdminToken : (token == "" ? null : token)));
        }
    }
}
