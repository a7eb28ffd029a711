using System.Web.Http;

using Unity;
using Unity.AspNet.WebApi;

using Evvovik.Melretra.SidexisPlugin.WebApiService;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(UnityWebApiActivator), nameof(UnityWebApiActivator.Start))]
[assembly: WebActivatorEx.ApplicationShutdownMethodAttribute(typeof(UnityWebApiActivator), nameof(UnityWebApiActivator.Shutdown))]

namespace Evvovik.Melretra.SidexisPlugin.WebApiService
{
  /// <summary>Provides the bootstrapping for integrating Unity with WebApi when it is hosted in ASP.NET</summary>
  public static class UnityWebApiActivator
  {
    /// <summary>Integrates Unity when the application starts.</summary>
    public static void Start()
    {
      // Replaces the Web API default resolver so controllers and their dependencies are built by
      // the shared Unity container. WebActivatorEx runs this before the application starts.
      var resolver = new UnityDependencyResolver(App_Start.UnityConfig.Container);
      GlobalConfiguration.Configuration.DependencyResolver = resolver;
    }

    /// <summary>Disposes the Unity container when the application is shut down.</summary>
    public static void Shutdown()
    {
      // Disposing the container also disposes the singletons it owns, so nothing may resolve from
      // it after this point.
      App_Start.UnityConfig.Container.Dispose();
    }
  }
}
