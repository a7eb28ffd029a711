using System.Collections.Generic;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Application
{
    /// <summary>
    /// Provides information about the sensor plugin version together with deployed packages
    /// </summary>
    public class ApplicationVersionInfo
    {
        /// <summary>
        /// Gets or sets the sensor plugin version.
        /// </summary>
        /// <value>
        /// The sensor plugin version.
        /// </value>
        public string SensorPluginVersion { get; set; }

        /// <summary>
        /// Version of the intraoral acquisition component, reported alongside the plugin version.
        /// </summary>
        public string IntraoralAcquisitionVersion { get; set; }
        /// <summary>
        /// Gets or sets the packages.
        /// </summary>
        /// <value>
        /// The packages.
        /// </value>
        public List<PackageInfo> Packages { get; set; }

        public List<DeviceModuleInfo> DeviceModules { get; set; }
    }

    /// <summary>
    /// Reports a loaded device module for each device type in the version information.
    /// </summary>
    public class DeviceModuleInfo
    {
        public string DeviceType { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }
    }
}
