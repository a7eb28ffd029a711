// Stand-in for the Microsoft.AspNet.WebApi.Versioning package: its controller selector, as far as the service needs
// it, so that controllers of one name in different namespaces (each API's ServiceController) all serve their routes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;

namespace Microsoft.Web.Http.Dispatcher
{
    /// <summary>
    /// The default selector, except that its controller mapping, from which the attribute routes are made, is keyed by
    /// full type name: the default one leaves out every controller whose name another controller shares.
    /// </summary>
    public class ApiVersionControllerSelector : DefaultHttpControllerSelector
    {
        private readonly HttpConfiguration _configuration;

        public ApiVersionControllerSelector(HttpConfiguration configuration) : base(configuration)
        {
            _configuration = configuration;
        }

        public override IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
        {
            var services = _configuration.Services;
            return services.GetHttpControllerTypeResolver().GetControllerTypes(services.GetAssembliesResolver()).ToDictionary(
                type => type.FullName,
                type => new HttpControllerDescriptor(_configuration, type.Name.Substring(0, type.Name.Length - ControllerSuffix.Length), type),
                StringComparer.OrdinalIgnoreCase);
        }
    }
}
