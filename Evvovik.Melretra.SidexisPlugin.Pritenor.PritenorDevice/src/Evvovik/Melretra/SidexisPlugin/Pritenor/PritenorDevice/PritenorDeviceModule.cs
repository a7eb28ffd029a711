/*
 * Plugs this device type into the host through a MEF export. RegisterTypes registers the listener
 * as a singleton. Initialize then registers the assembly under DeviceType, copies each embedded
 * icon into the web host's resource folder, and resolves and runs the listener, which Uninitialize
 * stops. The icon map's values are manifest resource names, and only their last two dot-separated
 * parts become file names.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
	[Export(typeof (IModule))]
	public class PritenorDeviceModule : IModule
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (PritenorDeviceModule));

		/// <summary>
		/// IconPath is built from this value once, when the type is initialised; assigning
		/// DeviceType later does not change IconPath.
		/// </summary>
		public static string DeviceType = "Pritenor";

		public static string IconPath = DeviceType + "/icons/";

		/// <summary>
		/// Keys are sensor model names; values are manifest resource names of the icons that
		/// PublishResources writes to disk.
		/// </summary>
		public static Dictionary<string, string> IconResourceMap = new Dictionary<string, string>
		{
			["Unknown"] = "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.WiFiPAT.png",
			["Melretra Elite"] = "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.melretra_elite_sensor_wifi.png",
			["Melretra 33"] = "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.melretra33_sensor_wifi.png",
			["Xios XG Select"] = "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.XIOS_XG_select_sensor_wifi.png",
			["Xios XG Supreme"]= "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.XIOS_XG_supreme_sensor_wifi.png",
			
		};

		private IPritenorDeviceListener _pritenorDeviceListener;

		public void RegisterTypes(IContainer containerProvider)
		{
			Log.Info("PritenorDeviceModule is registering types.");
            containerProvider.RegisterSingleton<IPritenorDeviceListener, PritenorDeviceListener>();
        }

        public void Initialize(IContainer containerProvider)
			{
            Log.Info("Initializing PritenorDeviceModule with DeviceType: " + DeviceType);

			var registrar = containerProvider.Resolve<IDeviceModuleRegistrar>();
			registrar.RegisterModule(DeviceType, Assembly.GetExecutingAssembly());

			var webHostMapper = containerProvider.Resolve<IWebHostMapper>();
			PublishResources(webHostMapper);

			_pritenorDeviceListener = containerProvider.Resolve<PritenorDeviceListener>();
			// The listener is kept in the field so that Uninitialize can stop the same instance.
			_pritenorDeviceListener?.Run();
		}

		public void Uninitialize()
		{
			Log.Info("Uninitialize Pritenor Module...");
			_pritenorDeviceListener?.Stop();
		}

		private void PublishResources(IWebHostMapper webHostMapper)
		{
			// Appends "Pritenor/icons/" to the host's resource virtual path, then maps that path
			// to a folder on disk.
			var resourceBasePath = webHostMapper.ResourceVirtualPath + IconPath;
			var resourcePath = webHostMapper.MapUrlToPhysicalPath(resourceBasePath);

			if (!Directory.Exists(resourcePath))
			{
				Log.Debug("Creating folder for icon resources " + resourcePath);
				Directory.CreateDirectory(resourcePath);
			}

			foreach (var kvp in IconResourceMap)
			{
				// extract path components
				var path = kvp.Value;
				// For "...Resources.WiFiPAT.png" the split gives parts ending in "WiFiPAT" and
				// "png"; SkipWhile drops every index below Length − 2, so the file is written as
				// WiFiPAT.png.
				var components = path.Split('.');

				// if the model has a version attached we only need model + extension, skipping version
				if (components.Length > 2)
				{
					path = string.Join(".", components.SkipWhile((val, index) => index < (components.Length - 2)));
				}

				// construct resource path in physical file system
				var imgFilePath = Path.Combine(resourcePath, path);

				Log.Debug("Publishing icon " + imgFilePath);

				
				// extract resource from embedded manifest
				var imgResourcePath = kvp.Value;
				// A missing resource gives a null stream. The FileStream is still opened with
				// FileMode.Create, so an empty file is created or an existing one truncated, and
				// CopyTo is skipped.
				using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(imgResourcePath))
				{
					using (var fileStream = new FileStream(imgFilePath, FileMode.Create, FileAccess.Write))
					{
						resourceStream?.CopyTo(fileStream);
					}
				}

			}
		}
	}
}
