using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// Authenticates a Web API request by Basic "userId:apiKey" through the IApiKeyBasicAuthenticationService, or by
    /// the Sidexis access-token header through the IAccessTokenService. The principal it sets carries the granted roles
    /// for [Authorize(Roles = ...)] and the user id as its name identifier. A request it can't authenticate keeps no
    /// principal, so [Authorize] refuses it with 401.
    /// </summary>
    /// <remarks>
    /// Lives in the Contracts assembly, beside the service interfaces it calls, under the namespace its users import.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiKeyBasicAuthenticationAttribute : Attribute, IAuthenticationFilter
    {
        public bool AllowMultiple => false;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var request = context.Request;
            var scope = request.GetDependencyScope();
            ApiConsumer consumer = null;

            var authorization = request.Headers.Authorization;
            if (authorization != null && authorization.Scheme == "Basic")
            {
                var credentials = DecodeBasic(authorization.Parameter);
                var separator = credentials?.IndexOf(':') ?? -1;
                if (separator > 0)
                {
                    var service = (IApiKeyBasicAuthenticationService)scope.GetService(typeof(IApiKeyBasicAuthenticationService));
                    consumer = service.AuthenticateKey(credentials.Substring(0, separator), credentials.Substring(separator + 1));
                }
            }
            else if (request.Headers.TryGetValues(SidexisHeaderNames.SidexisAccessToken, out var values))
            {
                var service = (IAccessTokenService)scope.GetService(typeof(IAccessTokenService));
                var token = service.ValidateAccessToken(values.FirstOrDefault());
                if (token != null)
                {
                    consumer = new ApiConsumer { UserId = token.User, Roles = token.ApiPermissions };
                }
            }

            if (consumer != null)
            {
                var claims = new[] { new Claim(ClaimTypes.NameIdentifier, consumer.UserId), new Claim(ClaimTypes.Name, consumer.UserId) }
                    .Concat((consumer.Roles ?? new string[0]).Select(role => new Claim(ClaimTypes.Role, role)));
                context.Principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "ApiKeyBasic"));
            }

            return Task.CompletedTask;
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        private static string DecodeBasic(string parameter)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(parameter ?? string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
