/*
 * Plugs Synergy USB support into the host as a MEF-exported IModule. RegisterTypes registers the
 * listener as a singleton and the USB notifier type. Initialize registers this assembly under the
 * device type, copies the embedded sensor icons into the web host's resource folder and starts the
 * listener. Uninitialize stops the listener if one was resolved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Composition;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice
{
    [Export(typeof(IModule))]
    public class SynergyDeviceModule : IModule
    {
        private ISynergyDeviceListener _synergyDeviceListener;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SynergyDeviceModule));

        /// <summary>
        /// DeviceType is the key for module registration and for device IDs built by the listener,
        /// and it is the first segment of the icon folder.
        /// </summary>
        public static string DeviceType = "SynergyUSB";
        /// <summary>
        /// Computed once from DeviceType during static initialization, giving SynergyUSB/icons/;
        /// later changes to DeviceType do not update it.
        /// </summary>
        public static string IconPath = DeviceType + "/icons/";
        /// <summary>
        /// Keys are sensor model names and values are manifest resource names in this assembly; the
        /// last two dot-separated parts of each value become the published file name.
        /// </summary>
        public static Dictionary<string, string> IconResourceMap = new Dictionary<string, string>()
        {
            {"Unknown", "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.USBModule.png"},
            {"Melretra Elite", "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.melretra_elite_sensor.png"},
            {"Melretra 33", "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.melretra33_sensor.png"},
            {"Xios XG Select", "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.XIOS_XG_select_sensor.png"},
            {"Xios XG Supreme", "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.XIOS_XG_supreme_sensor.png"}
        };

        public void RegisterTypes(IContainer containerProvider)
        {
            Log.Info("SynergyDeviceModule is registering types.");

            containerProvider.RegisterSingleton<ISynergyDeviceListener, SynergyDeviceListener>();
            containerProvider.RegisterType<USBHost.Contracts.IDeviceNotifier, USBHost.DeviceNotifier>();
        }

        public void Initialize(IContainer containerProvider)
        {
            Log.Info("Initializing SynergyDeviceModule with DeviceType: " + DeviceType);

            var deviceModuleRegistrar = containerProvider.Resolve<IDeviceModuleRegistrar>();
            deviceModuleRegistrar.RegisterModule(DeviceType, Assembly.GetExecutingAssembly());

            var webHostMapper = containerProvider.Resolve<IWebHostMapper>();
            PublishResources(webHostMapper);

            // Resources are published before the listener starts, so the icon files exist before
            // any device is reported. The null-conditional call skips Run when resolution yields
            // null.
            _synergyDeviceListener = containerProvider.Resolve<SynergyDeviceListener>();
            _synergyDeviceListener?.Run();
        }

        public void Uninitialize()
        {
            Log.Info("Uninitialize Synergy Module...");
            if (_synergyDeviceListener != null)
                _synergyDeviceListener.Stop();
        }

        void PublishResources(IWebHostMapper webHostMapper)
        {
            // ResourceVirtualPath followed by SynergyUSB/icons/ is mapped to a disk folder, which
            // is created if missing.
            var resourcePath = webHostMapper.ResourceVirtualPath + IconPath;
            var physicalPath = webHostMapper.MapUrlToPhysicalPath(resourcePath);
            if (!Directory.Exists(physicalPath))
            {
                Log.Debug("Creating folder for icon resources " + physicalPath);
                Directory.CreateDirectory(physicalPath);
            }

            foreach (var resourceMap in IconResourceMap)
            {
                var resourceName = resourceMap.Value;
                string targetFilename = resourceName;

                var components = targetFilename.Split('.');
                if (components.Length > 2)
                {
                    // Keeps only the last two components, so the resource ending in
                    // Resources.USBModule.png is written as USBModule.png. Names with two or fewer
                    // parts are used whole.
                    targetFilename = string.Join(".", components.SkipWhile((val, index) => index < components.Length - 2));
                }
                string targetPath = Path.Combine(physicalPath, targetFilename);
                Log.Debug("Publishing icon " + targetPath);
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // FileMode.Create overwrites any earlier copy, so the icons are rewritten on
                    // every Initialize.
                    using (var fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write))
                    {
                        if (stream == null) continue;

                        stream.CopyTo(fileStream);
                    }
                }
            }
        }
    }
}
