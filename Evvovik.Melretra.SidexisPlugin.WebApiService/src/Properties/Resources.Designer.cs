using System.Resources;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Properties
{
  /// <summary>
  /// The service's localizable texts, kept in Properties/Resources.resx.
  /// </summary>
  internal static class Resources
  {
    private static ResourceManager _resourceManager;

    internal static ResourceManager ResourceManager =>
      _resourceManager ?? (_resourceManager = new ResourceManager("Evvovik.Melretra.SidexisPlugin.WebApiService.Properties.Resources", typeof(Resources).Assembly));
  }
}
