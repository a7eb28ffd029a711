/*
 * A MEF-exported module that registers the calibration types and a singleton device listener.
 * During initialization it writes the embedded icon images to the web host's icon folder and
 * registers this assembly under the device type. It then enables the listener and adds the devices
 * that are already connected. Initialize resolves the listener registered in RegisterTypes, so
 * RegisterTypes must run first. Uninitialize disables the listener stored in the
 * _velocityDeviceListener field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;
using Evvovik.Melretra.SidexisPlugin.Velocity.Contracts;
using Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice;


namespace Evvovik.Melretra.SidexisPlugin.VelocityDevice
{
    [Export(typeof(IModule))]
    public class VelocityDeviceModule : IModule
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VelocityDeviceModule));
        public static string DeviceType = "Velocity";
        /// <summary>
        /// Evaluates to "Velocity/icons/" and is appended to the web host's resource virtual path
        /// when icons are published.
        /// </summary>
        public static string IconPath = DeviceType + "/icons/";

        private IVelocityDeviceListener _velocityDeviceListener;

        /// <summary>
        /// Maps sensor model names to manifest resource names. PublishResources here reads only the
        /// values; every entry is written out as a file, whatever its key.
        /// </summary>
        public static Dictionary<string, string> IconResourceMap = new Dictionary<string, string>
        {
            { "Unknown", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.Velocity.png" },
            { "Melretra Elite", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.melretra_elite_sensor.png" },
            { "Melretra 33", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.melretra33_sensor.png" },
            { "Xios XG Select", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.XIOS_XG_select_sensor.png" },
            { "Xios XG Supreme", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.XIOS_XG_supreme_sensor.png" },
            { "Xios AE", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.Sensor_XiosAE.png" },
            { "Melretra AE", "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.Sensor_MelretraAE.png" },

        };
        public void RegisterTypes(IContainer containerProvider)
        {
            Log.Info("Registering Types for Velocity Module");
            // Registered as a singleton, so the Resolve in Initialize yields the shared listener
            // instance.
            containerProvider.RegisterSingleton<VelocityDeviceListener>(null);
            containerProvider.RegisterType<ICalibrationFactory, CalibrationFactory>(null);
            containerProvider.RegisterType<ICalibrator, Calibrator>(null);
        }

        public void Initialize(IContainer containerProvider)
        {
            Log.Info($"Initializing Velocity Module with DeviceType: {DeviceType}");
            var mapper = containerProvider.Resolve<IWebHostMapper>(null);
            this.PublishResources(mapper);
            var deviceModuleRegistrar = containerProvider.Resolve<IDeviceModuleRegistrar>(null);
            var executingAssembly = Assembly.GetExecutingAssembly();
            deviceModuleRegistrar.RegisterModule(DeviceType, executingAssembly);

            // The resolved listener is kept in a field so that Uninitialize can disable the same
            // instance.
            _velocityDeviceListener = containerProvider.Resolve<VelocityDeviceListener>(null);
            _velocityDeviceListener?.EnableListener(true);
            // Enabling the listener first and then adding the devices already present covers
            // devices plugged in before the module started.
            _velocityDeviceListener?.AddConnectedDevices();
        }
        public void Uninitialize()
        {
            Log.Info("Uninitialize Velocity Module...");
            _velocityDeviceListener?.EnableListener(false);
        }
        private void PublishResources(IWebHostMapper webHostMapper)
        {
            // The virtual URL is built as ResourceVirtualPath followed by "Velocity/icons/" and
            // then mapped to a disk folder, which is created if it is absent.
            var iconUrl = webHostMapper.ResourceVirtualPath + IconPath;
            var iconPath = webHostMapper.MapUrlToPhysicalPath(iconUrl);
            if (!Directory.Exists(iconPath))
            {
                Log.Debug("Creating folder for icon resources " + iconPath);
                Directory.CreateDirectory(iconPath);
            }

            foreach (var kvp in IconResourceMap)
            {
                var resourceName = kvp.Value;
                var name = resourceName;
                var components = name.Split('.');
                // Keeps only the last two dot-separated parts, the file name and its extension.
                // For example, "...VelocityDevice.Resources.Velocity.png" becomes "Velocity.png".
                // A name with two or fewer parts is used unchanged.
                if (components.Length > 2)
                {
                    // Strip namespace
                    name = string.Join(".", components.SkipWhile((val, index) => index < components.Length - 2));
                }
                var iconFile = Path.Combine(iconPath, name);
                Log.Debug("Publishing icon " + iconFile);

                // FileMode.Create overwrites an existing file on each initialization. If the
                // resource is not found, the stream is null and CopyTo is skipped, which leaves a
                // zero-length file.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                using (var iconFileStream = new FileStream(iconFile, FileMode.Create, FileAccess.Write))
                    stream?.CopyTo(iconFileStream);
            }
        }
    }
}
