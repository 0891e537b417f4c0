/*
 * Supplies one fixed CORS policy to Web API. The attribute builds a policy that allows any header,
 * only GET and POST, and two listed origins. The factory hands the same provider instance back for
 * every request, so all requests share one policy object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace DorneDex.App_Start
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class MyCorsPolicyAttribute : Attribute, ICorsPolicyProvider
    {
        /// <summary>
        /// Built once in the constructor and returned as is, so any change to it affects every
        /// later request served by this instance.
        /// </summary>
        private CorsPolicy _policy;

        public MyCorsPolicyAttribute()
        {
            // Create a CORS policy.
            _policy = new CorsPolicy
            {
                AllowAnyHeader = true
            };

            _policy.Methods.Add("GET");
            _policy.Methods.Add("POST");
            // Add allowed origins.
            _policy.Origins.Add("http://localhost:4200");
            _policy.Origins.Add("https://legalportal.example");
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(System.Net.Http.HttpRequestMessage request)
        {
            return Task.FromResult(_policy);
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The cancellation token is ignored because the policy is already built.
            return GetCorsPolicyAsync(request);
        }
    }

    public class CorsPolicyFactory : ICorsPolicyProviderFactory
    {

        private ICorsPolicyProvider _provider = new MyCorsPolicyAttribute();

        public ICorsPolicyProvider GetCorsPolicyProvider(System.Net.Http.HttpRequestMessage request)
        {
            return _provider;
        }
    }
}
