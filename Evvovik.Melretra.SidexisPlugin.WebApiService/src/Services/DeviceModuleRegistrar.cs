/*
 * Maps each device type to the assembly registered for it. A lock on the dictionary keeps
 * concurrent registrations and lookups from interleaving.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Records the device type and assembly of each device module that initialized.
  /// </summary>
  public class DeviceModuleRegistrar : IDeviceModuleRegistrar
  {
    private readonly Dictionary<string, Assembly> _modules = new Dictionary<string, Assembly>();

    public void RegisterModule(string deviceType, Assembly deviceAssembly)
    {
      lock (_modules)
      {
        // A repeated device type replaces the earlier assembly instead of throwing.
        _modules[deviceType] = deviceAssembly;
      }
    }

    public List<string> GetLoadedDeviceModules()
    {
      lock (_modules)
      {
        // Returns a copy of the keys, so callers can enumerate it outside the lock.
        return _modules.Keys.ToList();
      }
    }

    public Assembly GetDeviceAssembly(string deviceType)
    {
      lock (_modules)
      {
        return _modules.TryGetValue(deviceType, out var assembly) ? assembly : null;
      }
    }
  }
}
