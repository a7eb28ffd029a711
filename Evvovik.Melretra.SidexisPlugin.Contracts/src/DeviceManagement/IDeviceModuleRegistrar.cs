/*
 * Maps device type strings to the assemblies implementing them, and lists loaded module names.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    public interface IDeviceModuleRegistrar
    {
        void RegisterModule(string deviceType, Assembly deviceAssembly);
        
        List<string> GetLoadedDeviceModules();

        Assembly GetDeviceAssembly(string deviceType);
    }
}
