namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// A unit's status as the device service reports it (RequestStatus and its status events), the
    /// DeviceStatusInformation XML document.
    /// </summary>
    [XmlRoot("DeviceStatusInformation")]
    public class DeviceStatus
    {
        public DeviceStateEnum DeviceState { get; set; }

        public DataReadyEnum DataReady { get; set; }

        public SensorStateEnum SensorState { get; set; }

        public SensorErrorCodeEnum SensorErrorCode { get; set; }

        public PowerStatusFlags PowerStatus { get; set; }

        public string SensorSerial { get; set; }
    }

    public enum DeviceStateEnum
    {
        /// <summary>
        /// Powered off while still connected to the network.
        /// </summary>
        DeviceOff,

        /// <summary>
        /// The image read cycle: ready for, or holding, an image.
        /// </summary>
        ImageRead,

        Transfer,
    }

    public enum DataReadyEnum
    {
        NoImage,
        ImageAvailable,
        WaitingForImage,
    }

    [Flags]
    public enum PowerStatusFlags
    {
        IsSleeping = 1,
    }
}
