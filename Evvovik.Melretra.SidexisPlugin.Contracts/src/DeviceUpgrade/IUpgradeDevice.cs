using System.IO;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade
{
    /// <summary>
    /// Gives package information and runs firmware upgrades; both upgrade methods return whether
    /// they succeeded.
    /// </summary>
    public interface IUpgradeDevice
    {
        /// <summary>
        /// Return device package information.
        /// </summary>
        /// <returns>Device package information.</returns>
        DevicePackageInfo GetDevicePackageInfo();

        /// <summary>
        /// Return sensor package information.
        /// </summary>
        /// <returns>Sensor package information.</returns>
        DevicePackageInfo GetSensorPackageInfo();

        /// <summary>
        /// Upgrades the device
        /// </summary>
        /// <param name="targetId">Identifier of the device</param>
        /// <returns>The execution status</returns>
        bool UpgradeDevice(string targetId);

        /// <summary>
        /// Upgrades the device using file stream
        /// </summary>
        /// <param name="upgradeStream"></param>
        /// <returns>The execution status</returns>
        bool UpgradeDeviceFromFile(Stream upgradeStream);
    }
}
