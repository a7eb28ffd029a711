using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts.FirmwarePackage
{
    /// <summary>
    /// The manifest of a firmware package zip (read with XmlSerializer): device packages by id and version, each with
    /// the files of its devices by type. The package the build embeds is not in the tree, so the ids and names here are
    /// the ones the code reads under, not taken from a package.
    /// </summary>
    public class FirmwarePackageManifest
    {
        public const string MANIFEST_FILENAME = "manifest.xml";

        public const string DEVICE_PACKAGE_ID_VELOCITY_INTERFACE = "VelocityInterface";
        public const string DEVICE_PACKAGE_ID_SENSOR_G1 = "SensorG1";
        public const string DEVICE_PACKAGE_ID_SENSOR_G2 = "SensorG2";
        public const string DEVICE_PACKAGE_ID_SENSOR_G3 = "SensorG3";

        public const string DEVICE_TYPE_FPGA = "FPGA";
        public const string DEVICE_TYPE_CYPRESS = "Cypress";
        public const string DEVICE_TYPE_SENSOR = "Sensor";

        public const string FILE_TYPE_UPGRADE = "Upgrade";
        public const string FILE_TYPE_OPERATIONAL = "Operational";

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

        public class File
        {
            public string Type { get; set; }

            public string Path { get; set; }

            public string Version { get; set; }
        }
    }
}
