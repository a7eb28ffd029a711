/*
 * Sets up the Kestrel-hosted ASP.NET Core pipeline. ConfigureServices registers logging, CORS, the
 * service's dependencies, authentication, authorization and MVC with Newtonsoft JSON settings, and
 * Configure then adds the CORS and MVC middleware in that order.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Cryptography;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel.Services;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel
{
    /// <summary>
    /// Class Startup.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Configures the services.
        /// </summary>
        /// <param name="services">The services.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddLogging(builder =>
            {
                builder.AddConsole();
            });
            services.AddCors();

            // configure dependency injection
            services.AddSingleton<Unity.IUnityContainer>(App_Start.UnityConfig.Container);
            // The singletons hand the existing Unity container and certificate-store instance to
            // every request. The settings manager, API helper and authorization service are
            // created anew for each request scope.
            services.AddSingleton<ISidexisApiCertificateStore>(SidexisApiCertificateStore.GetInstance());
            services.AddScoped<Contracts.Settings.ISettingsManager, SettingsManager>();
            services.AddScoped<ISidexisApiHelper, SidexisApiHelperV6>();
            services.AddScoped<ClientCertificateAuthorizationService>();

            // configure authentication
            services.AddAuthentication();

            // add authorization
            services.AddAuthorization();

            // configure MVC
            services.AddMvc()
                .AddJsonOptions(options =>
                {
                    // DefaultContractResolver keeps property names exactly as declared, instead of
                    // the camel-case names that MVC's JSON defaults produce.
                    options.SerializerSettings.ContractResolver = new DefaultContractResolver();
                    // Enum values are written and read as their names rather than as numbers.
                    options.SerializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
                });
        }

        /// <summary>
        /// Configures the specified application.
        /// </summary>
        /// <param name="app">The application.</param>
        public void Configure(IApplicationBuilder app)
        {
            // CORS is added before MVC so that its middleware sees each request, including
            // preflight requests, before MVC routing does.
            app.UseCors();
            // apply prepared routes
            app.UseMvc();
        }
    }
}
