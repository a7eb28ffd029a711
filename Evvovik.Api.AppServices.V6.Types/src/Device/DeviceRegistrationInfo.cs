using Evvovik.Api.AppServices.V6.Types.Media;
using System.Diagnostics.CodeAnalysis;

namespace Evvovik.Api.AppServices.V6.Types.Device
{
    /// <summary>
    /// Payload to register a Device.
    /// </summary>
    public class DeviceRegistrationInfo
    {
        /// <summary>
        /// Unique Device Identifier. Vendor specific. 
        /// </summary>
        public string Uid { get; set; }

        /// <summary>
        /// Device Display Name used in Device Properties.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Device Image represented as byte array.
        /// SIDEXIS will resize the image, please consider filling 100% of the byte array. 
        /// </summary>
        public byte[] DeviceImage { get; set; }

        /// <summary>
        /// Initial Device State shown in SIDEXIS after registration. 
        /// </summary>
        public DeviceState CurrentDeviceState { get; set; }

        /// <summary>
        /// Bind device to given client machine names.
        ///
        /// For instance you have two PCs with SIDEXIS Database on it and two Database Clients.
        /// if you set this string array to { "PC-1", ""PC-3" } the device will be bound to PC-1 and PC-3.
        /// </summary>
        public string[] ExclusivelyBoundMachineNames { get; set; }

        /// <summary>
        /// Take Types supported by device. Please refer to vendor documentation.
        /// Classic Types will be used to sort the media in SIDEXIS to the correct place in the media tree. 
        /// 
        /// If your device supports multiple takes you must split them into the proper
        /// media-types inside the applications. SIDEXIS will summarize them below side pane automatically.
        /// Unclassified devices will be moved to unclassified folders.
        /// </summary>
        public ClassicTakeType[] AcceptedTakeTypes { get; set; }

        /// <summary>
        /// URL that loads the AcquisitionView web UI for this descriptor. This URL will be loaded when SIDEXIS application launches a study and this descriptor is an acquisition descriptor.
        /// </summary>
        public string AcquisitionViewUrl { get; set; }

        /// <summary>
        /// If Sidexis mediaview is enabled, the UI for acquisition will not be visible because the third column will be hidden. enable this flag to use the whole third column for acquisition UI.
        /// </summary>
        public bool UseWholeSpaceForAcquisitionView { get; set; }

        /// <summary>
        /// URL used to show a configuration page of the Device. If this is null, no configuration is shown in SIDEXIS.
        /// </summary>
        public string SettingsViewUrl { get; set; }

        /// <summary>
        /// URL to query the status of the device via HTTP GET request. Response should be a JSON object containing the field state. state must be one of:
        ///     available, inProgress, error, rescue, unavailable
        /// 
        /// SIDEXIS will poll this url cyclic in defined and configurable interval. The request is limited to 10 seconds timeout.
        /// Please note: Calling an unreachable address will result in a 30 second timeout in Sidexis.
        ///
        /// The webLot token will be sent in the "Authorization" header.
        /// </summary>
        public string DeviceStatusUrl { get; set; }

        /// <summary>
        /// URL to authenticate against the SIDEXIS Web API
        /// </summary>
        public string AuthenticationUrl { get; set; }

        /// <summary>
        /// where is the device located?
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// additional information to be shown on the device information page
        /// </summary>
        public UserDefinedInformation[] UserDefinedInformation { get; set; }

        /// <summary>
        /// Scan modes the device supports, taken from the device ScanMode enum (Standard, Oem), not
        /// the order ScanMode enum that shares its name.
        /// </summary>
        public ScanMode[] SupportedScanModes { get; set; }

        /// <summary>
        /// shows/hides device in settings/devices. Default is true but can overridden by Sidexis settings.
        /// </summary>
		public bool? ShowInSettings { get; set; } = true;

		/// <summary>
		/// Thumbprint of the server certificate, carried as a string alongside the registration.
		/// </summary>
		public string ServerThumbprint { get; set; }

		/// <summary>
		/// Raw bytes sent with the registration; nothing in this type encodes or checks them, so
		/// sender and receiver must agree on their format.
		/// </summary>
		public byte[] Secret { get; set; }
    }
}
