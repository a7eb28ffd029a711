using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using System;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts
{
    /// <summary>
    /// One WiFi unit as the plugin sees it: its identity and state from the device service, the pairing
    /// with this machine, and the sensor's parameters, information and images.
    /// </summary>
    public interface IPritenorDevice
    {
        event EventHandler<StatusChangedEventArgs> OnImageStatusChanged;

        string DeviceUUID { get; }

        string DeviceName { get; }

        string DeviceSerial { get; }

        string SensorSerial { get; }

        string PritenorIpAddress { get; }

        /// <summary>
        /// NaN when the unit reports no battery strength.
        /// </summary>
        double BatteryStrengthPercentage { get; }

        bool IsCharging { get; }

        string ConnectedClient { get; }

        string Version { get; }

        string VersionFpga { get; }

        /// <summary>
        /// Paired to this machine.
        /// </summary>
        bool IsInitialized { get; }

        bool ExposureReadiness { get; }

        ImageStatus ImageStatus { get; }

        bool EnableExposureReadiness(bool bEnable);

        PritenorParamInfo ReadParameters();

        bool WriteParameters(PritenorParamInfo pritenorParamInfo);

        SensorInformation ReadSensorInformation();

        /// <summary>
        /// Pairs the unit with this machine; null when an Uninitialize cancelled it.
        /// </summary>
        bool? Initialize(bool isAutoPair);

        bool Uninitialize();

        /// <summary>
        /// The image's 16-bit pixels as bytes and the sensor that took it; null when no image could be read.
        /// </summary>
        Tuple<byte[], SensorInformation> ReadImage();
    }
}
