using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.FirmwarePackage
{
    /// <summary>
    /// The manifest (XML) of a WiFi firmware package: its device packages (the WiFi module, the sensors of
    /// each generation), each with the devices it upgrades and their files. The ids and types a package uses
    /// are not in the tree; the constants below name what each stands for.
    /// </summary>
    public class FirmwarePackageManifest
    {
        public const string MANIFEST_FILENAME = "manifest.xml";

        public const string DEVICE_PACKAGE_ID_WIFI_MODULE = "WiFiModule";
        public const string DEVICE_PACKAGE_ID_SENSOR_G1 = "SensorG1";
        public const string DEVICE_PACKAGE_ID_SENSOR_G2 = "SensorG2";

        public const string DEVICE_TYPE_PAT = "PAT";
        public const string DEVICE_TYPE_FPGA = "FPGA";
        public const string DEVICE_TYPE_SENSOR = "Sensor";

        public List<DevicePackage> DevicePackages { get; set; } = new List<DevicePackage>();

        public class DevicePackage
        {
            public string Id { get; set; }

            public string Version { get; set; }

            public List<Device> Devices { get; set; } = new List<Device>();
        }

        public class Device
        {
            public string Type { get; set; }

            public List<File> Files { get; set; } = new List<File>();
        }

        /// <summary>
        /// Path is relative to the package's root folder.
        /// </summary>
        public class File
        {
            public string Path { get; set; }

            public string Version { get; set; }
        }
    }
}
