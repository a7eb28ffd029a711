using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Web.Http;
using Microsoft.Web.Http.Versioning;
using System.Web.Http.ExceptionHandling;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Exceptions;
using Unity;
using System.Diagnostics;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Unity.Injection;
using Unity.Registration;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using LorsaTra.Sidexis.NodeAuthentication.Client;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.MPPS;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Services;
using Evvovik.Melretra.SidexisPlugin.Routing;
using Evvovik.Melretra.SidexisPlugin.Services.NodeAuthentication;
using Evvovik.Melretra.SidexisPlugin.Types.Sensor;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Attributes;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Filters;
using Evvovik.Melretra.SidexisPlugin.WebApiService.MessageHandlers;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start
{
   /// <summary>
   /// Holds the Web API teardown; Unregister is the shutdown counterpart and releases the sensor
   /// and acquisition singletons kept by the Unity container.
   /// </summary>
   public static class WebApiConfig
   {
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WebApiConfig));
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
