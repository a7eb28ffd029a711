using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Web.Http;
using Microsoft.Web.Http.Versioning;
using System.Web.Http.ExceptionHandling;
using Unity;
using System.Diagnostics;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Unity.Injection;
using Unity.Registration;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using System.Web.Http.Routing;
using Newtonsoft.Json.Converters;
using LorsaTra.Sidexis.NodeAuthentication.Client;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start
{
   /// <summary>
   /// Holds the Web API set-up and teardown; Unregister is the shutdown counterpart and releases the sensor
   /// and acquisition singletons kept by the Unity container.
   /// </summary>
   public static class WebApiConfig
   {
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WebApiConfig));

      /// <summary>
      /// Registers the configuration in the container, loads the modules (whose assemblies then hold controllers
      /// too), and maps the attribute routes with the apiVersion constraint of the versioned APIs.
      /// </summary>
      public static void Register(HttpConfiguration config)
      {
         Log.Info("***********************************************");
         Log.Info("Evvovik Intraoral Sensor Web Service Starting...");
         Log.Info("***********************************************");

         var container = UnityConfig.Container;
         container.RegisterInstance(config);
         config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new StringEnumConverter());

         ModuleLoader.LoadModules(container);
         config.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(IsLoadableControllerType));

         config.AddApiVersioning(options => options.AssumeDefaultVersionWhenUnspecified = true);
         var constraintResolver = new DefaultInlineConstraintResolver();
         constraintResolver.ConstraintMap.Add("apiVersion", typeof(ApiVersionRouteConstraint));
         config.MapHttpAttributeRoutes(constraintResolver);
         config.EnsureInitialized();
      }

      /// <summary>
      /// The default controller test, except that a type which can't be loaded here (one whose fields are of a
      /// type whose assembly is missing, such as WPF's under Mono) is no controller rather than a failed start.
      /// </summary>
      private static bool IsLoadableControllerType(Type type)
      {
         try
         {
            return type.IsClass && type.IsVisible && !type.IsAbstract && typeof(System.Web.Http.Controllers.IHttpController).IsAssignableFrom(type)
                   && type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
         }
         catch (TypeLoadException)
         {
            return false;
         }
      }

      public static void Unregister()
      {
         Log.Info("Unregistering Http Configuration...");

         // The container is looked up through the global resolver; if none can be served, nothing
         // is disposed and only the stop banner is logged.
         var container = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(IUnityContainer)) as IUnityContainer;

         // Each manager is disposed in its own try block so a failure in the first still lets the
         // second be released.
         if (container != null)
         {
            // Ensure DeviceManager is dispose properly (i.e. shutdown devices etc.)
            try
            {
               Log.Debug("Disposing Device Manager...");
               // Resolve may build a fresh instance if none exists, so disposing it is then
               // harmless but not a no-op.
               var deviceManager = container.Resolve<IDeviceManager>();
               deviceManager.Dispose();
            }
            catch (Exception e)
            {
               // Only the message is logged, not the stack trace; shutdown continues regardless of
               // the failure.
               Log.ErrorFormat("Exception encountered while disposing Device Manager\n{0}", e.Message);
            }

            // Ensure AcquisitionManager is dispose properly (i.e. dispose singleton infrastructure)
            try
            {
               Log.Debug("Disposing Acquisition Manager...");
               // Disposed after the Device Manager, so devices are shut down before the shared
               // acquisition infrastructure they may use goes away.
               var acquisitionManager = container.Resolve<IAcquisitionManager>();
               acquisitionManager.Dispose();
            }
            catch (Exception e)
            {
               Log.ErrorFormat("Exception encountered while disposing Acquisition Manager\n{0}", e.Message);
            }
         }

         Log.Info("***********************************************");
         Log.Info("Evvovik Intraoral Sensor Web Service Stopping...");
         Log.Info("***********************************************");
      }
   }
}
