using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    /// <summary>
    /// Represents an x-ray imaging device within the context of Sidexis
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Represents the format which identifies the device uniquely within the system.
        /// COS sensors: COS_[serialnumber]
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Represents the type of device
        /// COS sensors: COS
        /// Cerec intraoral cameras: CER_BLUE, CER_BEAM
        /// Emulators: EMULATOR_[CUID]
        /// </summary>
        string DeviceType { get; }

        /// <summary>
        /// A friendly name for the device (for visualization)
        /// COS sensors: COS Gen2
        /// Cerec intraoral cameras: Cerec Omnicam
        /// Emulators: Emulator [CUID]
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// The device status
        /// </summary>
        DeviceStatus DeviceStatus { get; set; }

        /// <summary>
        /// Whether the device can currently accept an exposure; implementations may set it.
        /// </summary>
        bool ExposureReadiness { get; set; }

        /// <summary>
        /// Reports changes of the ImageStatus property.
        /// </summary>
        event EventHandler<StatusChangedEventArgs> OnImageStatusChanged;

        /// <summary>
        /// Null when the binning mode is not known.
        /// </summary>
        BinningMode? Binning { get; }

        /// <summary>
        /// Triggers a request to update the binning mode on the sensor
        /// </summary>
        /// <param name="newBinningMode">The new binning mode</param>
        /// <returns></returns>
        bool TryUpdateSensorBinning(BinningMode newBinningMode);

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <returns></returns>
        bool? Initialize();
        /// <summary>
        /// The returned bool reports whether uninitialising succeeded.
        /// </summary>
        bool Uninitialize();

        ImageStatus ImageStatus { get; }

        /// <summary>
        /// Reads an image from the device.
        /// </summary>
        /// <returns></returns>
        ReadImageResult ReadImage();

        /// <summary>
        /// Get information about the device - serializable to the client
        /// </summary>
        /// <returns></returns>
        DeviceInfo GetDeviceInfo();

        /// <summary>
        /// Get information about the sensor - serializable to the client
        /// </summary>
        /// <returns></returns>
        SensorInfo GetSensorInfo();
    }
}
