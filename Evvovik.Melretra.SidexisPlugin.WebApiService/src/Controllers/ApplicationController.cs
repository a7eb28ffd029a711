/*
 * Reports version details for the plugin and checks a remote release list for updates, behind
 * API-key basic authentication. Get gathers the executing assembly's version, the acquisition web
 * app's VERSION file, every package and one entry per loaded device module. CheckForUpdates
 * downloads an XML release list, deserializes it and picks the newest release the running build
 * may upgrade to. The three injected services are only read, so no call order is required.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Application;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Version = System.Version;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers
{
  [ApiKeyBasicAuthentication]
  [Authorize]
  [RoutePrefix("api/application")]
  public class ApplicationController : ApiController
  {
    private static readonly ILog Log = LogManager.GetLogger(
      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IDeviceModuleRegistrar _deviceModuleRegistrar;
    private readonly IPackageManager _packageManager;
    private readonly IWebHostMapper _webHostMapper;

    public ApplicationController(IDeviceModuleRegistrar deviceModuleRegistrar, IPackageManager packageManager, IWebHostMapper webHostMapper)
    {
      _deviceModuleRegistrar = deviceModuleRegistrar;
      _packageManager = packageManager;
      _webHostMapper = webHostMapper;
    }

    [HttpGet, Route("")]
    public async Task<ApplicationVersionInfo> Get()
    {
      Log.Info("Request for Application Version Info");

      var deviceTypes = _deviceModuleRegistrar.GetLoadedDeviceModules();
      // The projection is deferred and runs when ToList is called in the initializer below, after
      // the VERSION file has been awaited. A device type whose assembly lookup returns null still
      // gets an entry, with Name and Version null.
      var deviceModuleInfos = deviceTypes.Select(type =>
      {
        var assemblyName = _deviceModuleRegistrar.GetDeviceAssembly(type)?.GetName();
        return new DeviceModuleInfo
        {
          DeviceType = type,
          Name = assemblyName?.Name,
          Version = assemblyName?.Version.ToString()
        };
      });

      // Initializer members run in order, so the version file is read before packages and device
      // modules are listed.
      return new ApplicationVersionInfo
      {
        SensorPluginVersion = Assembly.GetExecutingAssembly()?.GetName()?.Version?.ToString(),
        IntraoralAcquisitionVersion = await GetIntraoralWebAppVersion(),
        Packages = _packageManager.GetAllPackages().ToList(),
        DeviceModules = deviceModuleInfos.ToList()
      };
    }

    [HttpGet, Route("update")]
    public async Task<ApplicationUpdateInfo> CheckForUpdates()
    {
      Log.Info("Checking for available updates");

      // The version of the assembly holding this controller is the baseline each release is
      // compared against.
      var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
      var appUpdateInfo = new ApplicationUpdateInfo
      {
        IsNewerVersionAvailable = false,
        CurrentVersion = currentVersion.ToString()
      };

      try
      {
        using (var webClient = new WebClient())
        {
          // The address comes from the ApplicationUpdateUrl app setting, falling back to the
          // built-in address when the setting is absent.
          var xmlString = await webClient.DownloadStringTaskAsync(ConfigurationManager.AppSettings["ApplicationUpdateUrl"] ?? "http://updates.example/software/SensorPlugin/releases/current");
          var releaseSerializer = new XmlSerializer(typeof(ApplicationReleases));
          using (var reader = new StringReader(xmlString))
          {
            var allReleases = (ApplicationReleases)releaseSerializer.Deserialize(reader);
            // A release qualifies when it is newer than the running version and its MinimumVersion
            // allows upgrading from it, and the highest qualifying version wins. For example,
            // running 2.1 with releases 2.2 (minimum 2.0) and 3.0 (minimum 2.2) yields 2.2, since
            // 3.0 needs 2.2 installed first.
            var latestRelease = allReleases.Releases
                                           .Where(rel => rel.Version > currentVersion &&
                                                         rel.MinimumVersion <= currentVersion)
                                           .OrderByDescending(rel => rel.Version)
                                           .FirstOrDefault();

            // With no qualifying release the response keeps IsNewerVersionAvailable false and
            // Release unset.
            if (latestRelease != null)
            {
              Log.Info($"New update found with version: {latestRelease.Version}");
              appUpdateInfo.IsNewerVersionAvailable = true;
              appUpdateInfo.Release = latestRelease;
            }
            return appUpdateInfo;
          }
        }
      }
      catch (Exception ex)
      {
        // Download, XML and comparison failures are logged and then passed on to the caller.
        Log.Error(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Returns the trimmed contents of the VERSION file under the acquisition virtual path, or null
    /// when the mapped file does not exist.
    /// </summary>
    private async Task<string> GetIntraoralWebAppVersion()
    {
      // The path is built relative to the virtual path and then mapped to a disk location by the
      // host mapper.
      var relativePath = Path.Combine(_webHostMapper.AcquisitionVirtualPath, "VERSION");
      var physicalPath = _webHostMapper.MapUrlToPhysicalPath(relativePath);

      if (File.Exists(physicalPath))
      {
        using (var reader = new StreamReader(physicalPath))
        {
          var version = await reader.ReadToEndAsync();
          return version.Trim();
        }
      }

      return null;
    }
  }
}
