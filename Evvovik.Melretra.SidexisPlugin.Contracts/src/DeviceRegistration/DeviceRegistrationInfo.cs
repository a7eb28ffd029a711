namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    public class DeviceRegistrationInfo
    {
        /// <summary>
        /// Unique id and must match with cloud configuration.
        /// </summary>
        public string Uid { get; set; }
        /// <summary>
        /// Essential to present to the user. This name it will show in a lister with another devices.
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Image source in bytes to present to the user in device list.
        /// </summary>
        public byte[] DeviceImage { get; set; }
        /// <summary>
        /// State of Device on first load of Acquisition Server. Most likely Available if
        /// not keep it as unavailable and raise events 'OnDeviceStateChanged'.
        /// </summary>
        public DeviceState CurrentDeviceState { get; set; }
        /// <summary>
        /// (optional) If value is given, this device be only registered for the
        /// machine/workstation with the specified name. For example Cerec devices.
        /// </summary>
        public string[] ExclusivelyBoundMachineNames { get; set; }
        /// <summary>
        /// Defines the take types that are accepted.
        /// </summary>
        public ClassicTakeType[] AcceptedTakeTypes { get; set; }

        /// <summary>
        /// URL to a preview screen displayed during the acquisition
        /// (optional)
        /// </summary>
        public string AcquisitionViewUrl { get; set; }

        /// <summary>
        /// When true the whole area below the toolbar is used for displaying the AcquisitionViewUrl
        /// </summary>
        public bool UseWholeSpaceForAcquisitionView { get; set; }

        /// <summary>
        /// URL to device specific settings
        /// (optional)
        /// </summary>
        public string SettingsViewUrl { get; set; }

        /// <summary>
        /// URL shown in the About app of Sidexis for service specific informations
        /// (optional)
        /// </summary>
        public string DeviceStatusUrl { get; set; }

        /// <summary>
        /// URL for unlocking the device for use in Sidexis (i.e. pin entering UI)
        /// (optional)
        /// </summary>
        public string AuthenticationUrl { get; set; }

        /// <summary>
        /// (optional) Location of a device in case of cart, used for example when deregistering
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// (optional) keys and values that originate from old OEM3 devicesDB table,
        /// for details see also:
        /// - 3D model of Advance_Main_Overview.vsdx, devicesDB
        /// - DA00631_3DEinschub_v1.1_Ho_Labor
        /// </summary>
        public UserDefinedInformation[] UserDefinedInformation { get; set; }


        /// <summary>
        /// (optional) Defines which scan modes are supported by the device. When not defined - the module packaging determines the scan modes.
        /// </summary>
        public ScanMode[] SupportedScanModes { get; set; }

        /// <summary>
        /// (optional) The thumbprint of the SSL certificate used to identify the sidexis server to the device. Must be in the format "11:22:33:44:...:EE:FF"
        /// </summary>
        public string ServerThumbprint { get; set; }

        /// <summary>
        /// (optional) The public key md5 of the SSL certificate used to identify the sidexis server to the device.
        /// </summary>
        public byte[] Secret { get; set; }

        /// <summary>
        /// (optional) When true, shows a button to this device in the system settings dialog. Default value: true.
        /// </summary>
        public bool? ShowInSettings { get; set; } = true;
    }

    /// <summary>
    /// A single key and value pair; the array that holds these does not stop the same key appearing
    /// twice.
    /// </summary>
    public class UserDefinedInformation
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
