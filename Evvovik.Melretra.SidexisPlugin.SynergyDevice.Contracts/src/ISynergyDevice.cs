using System;
using System.Linq;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto;
using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;
using MelretraTypes = Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    ///     Infrastructure for interacting with synergy devices.
    /// </summary>
    public interface ISynergyDevice
    {
        /// <summary>
        ///     Will be raised whenever the ImageStatus changes.
        /// </summary>
        event EventHandler<StatusChangedEventArgs> OnImageStatusChanged;

        /// <summary>
        ///      Gets or sets the time-out value in milliseconds for the synchronous Write command.
        /// </summary>
        /// <returns>
        ///      Gets the time-out value in milliseconds.
        /// </returns>
        int WriteTimeout { get; set; }

        /// <summary>
        ///      Gets or sets the time-out value in milliseconds for the synchronous Read command.
        /// </summary>
        /// <returns>
        ///      Gets or sets the time-out value in milliseconds for the synchronous Read command.
        /// </returns>
        int ReadTimeout { get; set; }

        /// <summary>
        /// Gets the path to the device, which is the Registry ID.
        /// e.g. USB\EXAMPLE&\12345
        /// </summary>
        /// <returns>
        /// Gets the path to the device, which is the Registry ID.
        /// </returns>
        string DevicePath { get; }

        /// <summary>
        /// Gets a Boolean value indicating whether the hardware is available.
        /// </summary>
        /// <returns>
        /// Gets a Boolean value indicating whether the hardware is available.
        /// </returns>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets a Boolean value indicating whether the hardware is initialized.
        /// </summary>
        /// <returns>
        /// Gets a Boolean value indicating whether the hardware is initialized.
        /// </returns>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets a Boolean value indicating whether the hardware is ready.
        /// </summary>
        /// <returns>
        /// Gets a Boolean value indicating whether the hardware is ready.
        /// </returns>
        bool IsReady { get; }

        /// <summary>
        /// Gets the current image status.
        /// </summary>
        /// <returns>
        /// Gets the current image status.
        /// </returns>
        ImageStatus ImageStatus { get; }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <returns>true if initialization succeeded, false otherwise</returns>
        bool Initialize();

        /// <summary>
        /// Uninitializes the device.
        /// </summary>
        /// <returns>true if uninitialize succeeded, false otherwise</returns>
        bool Uninitialize();

        /// <summary>
        /// Gets the driver, firmware version information of the Synergy device.
        /// </summary>
        /// <returns>
        /// Returns the driver, firmware version information of the Synergy device.
        /// </returns>
        VersionDto GetVersionInfo();

        /// <summary>
        /// Gets all the versions related to the sensor.
        /// </summary>
        /// <returns>
        /// Returns the primary, startup, operational, upgrade, configuration, and other versions for the sensor firmware.
        /// </returns>
        SensorVersionDto GetSensorVersionInfo();

        /// <summary>
        /// Gets data stored in the id_data_synergy structure. (Has PID, VID, License)
        /// </summary>
        /// <returns>
        /// Returns the id_data_synergy structure.
        /// </returns>
        IdDataDto GetSensorInfo();

        /// <summary>
        /// Sets the exposure readiness of the sensor.
        /// </summary>
        /// <param name="bReady">Indicates if sensor should be ready for exposure.</param>
        void SetExposureReadiness(bool bReady);

        /// <summary>
        /// Gets processing and usb params from the sensor.
        /// </summary>
        /// <returns>
        /// Returns sensor processing and usb params.
        /// </returns>
        SensorParamsDto GetSensorParams();

        /// <summary>
        /// Sets processing and usb params on the sensor.
        /// </summary>
        /// <param name="sensorParams">Sensor Parameters.</param>
        void SetSensorParams(SensorParamsDto sensorParams);

        /// <summary>
        /// Asynchronous request to aquire new image.
        /// </summary>
        void RequestPattern(uint patternType = 2u);

        /// <summary>
        /// Reads an image, but we already do this in USBHostDevice/Diagnostics etc.
        /// </summary>
        /// <returns>
        /// Returns an image in byte[].
        /// </returns>
        byte[] ReadImage(int totalBytes);

        /// <summary>
        /// Method to Retrieve the overall USB_STATUS Structure.
        /// </summary>
        /// <returns>
        /// Returns the overall USB_STATUS Structure.
        /// </returns>
        MelretraTypes.USB_STATUS? GetUsbStatus();

        /// <summary>
        /// Method to retrieve an update of the USB_STATUS. 
        /// </summary>
        /// <returns>
        /// Returns an updated USB_STATUS.  NOTE: this only works on Synergy/CALRONOR.
        /// </returns>
        bool RequestStatus();

        /// <summary>
        /// This property allows you to set the read image process timeout. The system will set this property based on the
        /// sensor's integration time. For example, we will calculate 57 fps to 30 fps as:
        /// WaitReadImageTimeout = (1.0 / 30.0) * 100000
        /// </summary>
        int UsbReadImageTimeout { get; set; }

        /// <summary>
        /// Proxy to the current sensor's binning state.
        /// </summary>
        BinningMode? Binning { get; }
    }

    /// <summary>
    /// OEM Vendor Codes.
    /// </summary>
    public enum OemCode
    {
        /// <summary>
        /// Unknown is 255, not 0, because 0 is a real vendor code; a raw OEM byte of 0 maps to
        /// Melretra.
        /// </summary>
        Unknown = 255,
        Melretra = 0,
        EvvovikXios = 1,
        Calronor = 2,
    }

    /// <summary>
    /// Values match the raw SensorType byte in the permanent identity data, which is compared
    /// against these codes by casting to byte.
    /// </summary>
    public enum SensorTypeCode
    {
        Unknown = 0x00,
        Simulator = 0x01,
        Synergy = 0x11,
        SynergyCutCorner = 0x12,
        Maximus = 0x13,
        SynergyG2 = 0x20,
        MaximusG2 = 0x21,
        Calronor33 = 0x22,
        Calronor33G2 = 0x23,
    }

    /// <summary>
    /// Derived from SensorTypeCode by IdPermanentDto.SensorGeneration; Simulator, SynergyCutCorner
    /// and any unlisted code give Unknown.
    /// </summary>
    public enum SensorGeneration
    {
        Unknown = 0x00,
        Gen1 = 0x01,
        Gen2 = 0x02,
        // Used by the Synergy device; its value is not in the tree.
        Synergy45,
    }

    /// <summary>
    /// Unknown is -1 so that 0 stays free for NotSupported; keep the numbers stable if they cross a
    /// process or device boundary.
    /// </summary>
    public enum ImageStatus
    {
        Unknown = -1,
        NotSupported = 0,
        NoHardware = 1,
        NoSensor = 2,
        NoFirmware = 3,
        WrongSensor = 4,
        BadFirmware = 5,
        ImageAvailable = 6,
        NotReady = 7,
        Triggering = 8,
        Ready = 9,
        Processing = 10,
        NoCalibrationData = 11,
        IdAvailable = 12,
        Initializing = 13,
        ParamsSet = 14,
        // Set by the Synergy device and read by its adapter; their values are not in the tree.
        UnknownError, Idle, Busy, Download, Correction, Successful, ExposuresError, Off,
        PatternReady, OperationReady, DiskGain, Read, LowThresholdCalibration, LowThresholdDetection,
        Integrate, ReadingReady, IoLineReadingReady, Clear,
    }
}
