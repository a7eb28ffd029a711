namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Provides info about the device and its status recorded during the image acquisition.
    /// </summary>
    public class GeneralAcquisitionInfo
    {
        /// <summary>
        /// Gets or sets the date and time of the acquisition.
        /// Can be null.
        /// </summary>
        public DateTime? AcquisitionDateTime { get; set; }

        /// <summary>
        /// Gets or sets the hardware type of the device, the value of "site" element in xml device file.
        /// E.g. ICam4, AC, Omnicam, ...
        /// Can be null.
        /// </summary>
        public string Hardware { get; set; }

        /// <summary>
        /// Gets or sets the device driver's software version, the value of "version" element and the number of the start level
        /// in the xml device file. E.g. "1.5.0_105_1234 (20)"
        /// Can be null.
        /// </summary>
        public string DeviceDriverSoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets firmware version of the device.
        /// Can be null.
        /// </summary>
        public string DeviceFirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the software version of the image processing software of the device, e.g. "FabBrariShakaraCam 4.0.0 B(3560 29.10.2008)".
        /// Can be null.
        /// </summary>
        public string ImageProcessingSoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the vendor information, e.g. "Evvovik", "Imetric", ...
        /// Can be null.
        /// </summary>
        public string Vendor { get; set; }

        /// <summary>
        /// Gets or sets ImageAreaDoseProduct.
        /// Can be null.
        /// </summary>
        public double? ImageAreaDoseProduct { get; set; }

        /// <summary>
        /// Gets or sets exposure time.
        /// Can be null.
        /// </summary>
        public int? ExposureTime { get; set; }

        /// <summary>
        /// Gets or sets x-ray tube current.
        /// Can be null.
        /// </summary>
        public int? XRayTubeCurrent { get; set; }

        /// <summary>
        /// Gets or sets x-ray tube voltage.
        /// Can be null.
        /// </summary>
        public double? XRayTubeVoltage { get; set; }

        /// <summary>
        /// Gets or sets tripod position.
        /// Can be null.
        /// </summary>
        public int? TripodPosition { get; set; }

        /// <summary>
        /// Gets or sets temple width.
        /// Can be null.
        /// </summary>
        public TempleWidthEnum? TempleWidth { get; set; }

        /// <summary>
        /// Gets or sets forehead brace.
        /// Can be null.
        /// </summary>
        public int? ForheadBrace { get; set; }

        /// <summary>
        /// Gets or sets jaw form.
        /// Can be null.
        /// </summary>
        public JawFormEnum? JawForm { get; set; }

        /// <summary>
        /// Gets or sets sequence id.
        /// Can be null.
        /// </summary>
        public int? SequenceId { get; set; }

        /// <summary>
        /// Gets or sets camera serial.
        /// Can be null.
        /// </summary>
        public string CameraSerial { get; set; }

        /// <summary>
        /// Gets or sets acquisition process was interrupted.
        /// Can be null.
        /// </summary>
        public bool? AcquisitionWasInterrupted { get; set; }

        /// <summary>
        /// Gets or sets the device serial number.
        /// Can be empty string.
        /// </summary>
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Gets or sets the tube serial number.
        /// Can be empty string.
        /// </summary>
        public string TubeSerial { get; set; }

        /// <summary>
        /// Gets or sets the diaphragm serial number.
        /// Can be empty string.
        /// </summary>
        public string DiaphragmSerial { get; set; }
    }
}
