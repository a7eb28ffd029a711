/*
 * Declares internal upgrade operations for a remote CPU, FPGA and sensor, each taking a file name
 * and returning a bool, plus a reset command.
 */
namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;

    using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

    internal interface ISynergyDeviceUpgrade
    {
        bool UpgradeRemoteCPU(string filename);

        bool UpgradeRemoteFPGA(string filename);

        /// <summary>
        /// The sensor upgrade also takes an UPGRADE_TARGET value.
        /// </summary>
        bool UpgradeSensor(string filename, UPGRADE_TARGET upgrade_type);

        void SendReset();
    }
}
