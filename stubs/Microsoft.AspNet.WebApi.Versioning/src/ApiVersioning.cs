// Stand-in for the Microsoft.AspNet.WebApi.Versioning package: the versioning options of a configuration and the
// "apiVersion" inline route constraint. A versioned route matches only when the version in its URL is one that the
// route's controller declares with [ApiVersion] (a controller that declares none serves the default version); a
// request that leaves the version out gets the default version when the options say so.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Routing;

namespace Microsoft.Web.Http.Versioning
{
    public class ApiVersioningOptions
    {
        public ApiVersion DefaultApiVersion { get; set; } = new ApiVersion(1, 0);

        public bool AssumeDefaultVersionWhenUnspecified { get; set; }
    }

    public static class HttpConfigurationExtensions
    {
        public static void AddApiVersioning(this HttpConfiguration configuration, Action<ApiVersioningOptions> setupAction)
        {
            var options = new ApiVersioningOptions();
            setupAction?.Invoke(options);
            configuration.Properties[typeof(ApiVersioningOptions)] = options;
            configuration.Services.Replace(typeof(IHttpControllerSelector), new Dispatcher.ApiVersionControllerSelector(configuration));
        }
    }

    public class ApiVersionRouteConstraint : IHttpRouteConstraint
    {
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName, IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            var options = request?.GetConfiguration()?.Properties.TryGetValue(typeof(ApiVersioningOptions), out var value) == true
                ? (ApiVersioningOptions)value
                : new ApiVersioningOptions();

            values.TryGetValue(parameterName, out var routeValue);
            ApiVersion version;
            if (string.IsNullOrEmpty(routeValue as string))
            {
                if (!options.AssumeDefaultVersionWhenUnspecified)
                {
                    return false;
                }

                version = options.DefaultApiVersion;
            }
            else if (!ApiVersion.TryParse((string)routeValue, out version))
            {
                return false;
            }

            if (routeDirection == HttpRouteDirection.UriGeneration || route?.DataTokens == null
                || !route.DataTokens.TryGetValue("actions", out var actions))
            {
                return true;
            }

            return ((IEnumerable<HttpActionDescriptor>)actions)
                .Select(action => action.ControllerDescriptor)
                .Any(controller => DeclaredVersions(controller, options).Contains(version));
        }

        private static IEnumerable<ApiVersion> DeclaredVersions(HttpControllerDescriptor controller, ApiVersioningOptions options)
        {
            var declared = controller.GetCustomAttributes<ApiVersionAttribute>().Select(attribute => attribute.Version).ToList();
            return declared.Count > 0 ? declared : new List<ApiVersion> { options.DefaultApiVersion };
        }
    }
}
