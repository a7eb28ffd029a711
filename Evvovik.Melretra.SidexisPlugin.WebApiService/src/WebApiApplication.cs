/*
 * The ASP.NET application class registers the Web API configuration at startup and calls its
 * matching unregister step when the application ends.
 */
using System.Web;
using System.Web.Http;

using Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService
{
  public class WebApiApplication : HttpApplication
  {
    protected void Application_Start()
    {
      GlobalConfiguration.Configure(WebApiConfig.Register);
    }


    protected void Application_End()
    {
      WebApiConfig.Unregister();
    }
  }
}
