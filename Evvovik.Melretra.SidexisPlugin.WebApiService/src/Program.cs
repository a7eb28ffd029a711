using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using log4net.Config;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Owin;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.Host.HttpListener;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.StaticFiles;
using Owin;
using Unity;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService
{
  /// <summary>
  /// Runs the service as a self-hosted process: Web API on the OWIN HttpListener server at the HostUrl
  /// setting, and the Kestrel host of api/sidexis-auth. Ctrl+C or the end of standard input stops it.
  /// </summary>
  public static class Program
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

    public static void Main()
    {
      XmlConfigurator.Configure();
      UnityWebApiActivator.Start();

      var hostUrl = ConfigurationManager.AppSettings["HostUrl"] ?? "http://localhost:43800/";
      var config = new HttpConfiguration { DependencyResolver = GlobalConfiguration.Configuration.DependencyResolver };
      using (WebApp.Start(hostUrl, app =>
      {
        var server = (OwinHttpListener)app.Properties[typeof(OwinHttpListener).FullName];
        UnityConfig.Container.RegisterInstance(server.Listener);
        WebApiConfig.Register(config);
        // The site's own files (device icons, media), as IIS served them from the folder the mapper maps.
        app.UseStaticFiles(new StaticFileOptions
        {
          RequestPath = new PathString("/web"),
          FileSystem = new PhysicalFileSystem(UnityConfig.Container.Resolve<IWebHostMapper>().MapUrlToPhysicalPath("/web/"))
        });
        app.UseWebApi(config);
      }))
      {
        IWebHost webHost = null;
        try
        {
          webHost = WebHostProvider.CreateWebHost();
          webHost.Start();
        }
        catch (Exception e)
        {
          Log.Error("The api/sidexis-auth host could not be started", e);
        }

        Log.Info($"Listening on {hostUrl}");
        var sidexisStart = Task.Run(() => RegisterWithSidexis());
        WaitForStop();
        sidexisStart.Wait();

        webHost?.StopAsync().Wait();
        webHost?.Dispose();
        ModuleLoader.UninitializeModules();
        WebApiConfig.Unregister();
        (UnityConfig.Container.Resolve<IDeviceRegistrar>() as DeviceRegistrar)?.Unregistration.Wait();
      }

      UnityWebApiActivator.Shutdown();
    }

    /// <summary>
    /// Registers the device with Sidexis and uploads the packages it lacks; the device is unregistered when
    /// Unregister disposes the device manager. The session manager comes first: sessions left from an earlier run
    /// put the device in the rescue state.
    /// </summary>
    private static void RegisterWithSidexis()
    {
      try
      {
        UnityConfig.Container.Resolve<ISidexisSessionManager>();
        UnityConfig.Container.Resolve<IDeviceRegistrar>().RegisterOrUpdateDevice(DeviceState.available).Wait();
        UnityConfig.Container.Resolve<IPackageManager>().UploadPackages().Wait();
      }
      catch (Exception e)
      {
        Log.Error("Registering with Sidexis failed", e);
      }
    }

    private static void WaitForStop()
    {
      var stop = new ManualResetEventSlim();
      Console.CancelKeyPress += (sender, e) =>
      {
        e.Cancel = true;
        stop.Set();
      };
      new Thread(() =>
      {
        while (Console.In.ReadLine() != null)
        {
        }
        stop.Set();
      }) { IsBackground = true }.Start();
      stop.Wait();
    }
  }
}
