namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    /// <summary>
    /// These strings match the EnumMember values on ClassicTakeType, so changing either side alone
    /// breaks the mapping between them.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Classic take type for intraoral x-ray.
        /// </summary>
        public const string ClassicTakeType_XrayIntraoral = "XI";
        /// <summary>
        /// Classic take type for x-ray volume.
        /// </summary>
        public const string ClassicTakeType_XrayVolume = "XV";
        /// <summary>
        /// Classic take type for extraoral x-ray - ceph photo.
        /// </summary>
        public const string ClassicTakeType_XrayExtraoralCeph = "XC";
        /// <summary>
        /// Classic take type for extraoral x-ray - pano photo.
        /// </summary>
        public const string ClassicTakeType_XrayExtraoralPanorama = "XP";
        /// <summary>
        /// Classic take type for extraoral x-ray - sagital photo.
        /// </summary>
        public const string ClassicTakeType_XrayExtraoralSagital = "XS";
    }
}
