/*
 * Acquisition details kept for a stored image, with no logic. Nearly every field is nullable or a
 * string, so an unset value stays null and can be told apart from a real zero or false.
 */
using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media
{
    public class GeneralAcquisitionInfo
    {
        public DateTime? AcquisitionDateTime { get; set; }
        public string Hardware { get; set; }
        public string DeviceDriverSoftwareVersion { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public string ImageProcessingSoftwareVersion { get; set; }
        public string Vendor { get; set; }
        /// <summary>
        /// These four dose fields have the same types as DoseInfo's DoseAreaProduct, ExposureTime,
        /// XRayTubeCurrent and XRayTubeVoltage, so values can be copied across without conversion.
        /// </summary>
        public double? ImageAreaDoseProduct { get; set; }
        public int? ExposureTime { get; set; }
        public int? XRayTubeCurrent { get; set; }
        public double? XRayTubeVoltage { get; set; }
        public int? TripodPosition { get; set; }
        public TempleWidthEnum? TempleWidth { get; set; }
        public int? ForheadBrace { get; set; }
        public JawFormEnum? JawForm { get; set; }
        public int? SequenceId { get; set; }
        public string CameraSerial { get; set; }
        /// <summary>
        /// Null means not reported, which is distinct from an explicit false.
        /// </summary>
        public bool? AcquisitionWasInterrupted { get; set; }
        public string DeviceSerial { get; set; }
        public string TubeSerial { get; set; }
        public string DiaphragmSerial { get; set; }
    }
}
