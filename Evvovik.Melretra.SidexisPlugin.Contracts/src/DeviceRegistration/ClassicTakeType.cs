using System.Runtime.Serialization;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    /// <summary>
    /// EnumMember gives the two letter code used in serialised form instead of the member name.
    /// These codes must stay in step with the strings in Constants.
    /// </summary>
    public enum ClassicTakeType
    {
        /// <summary>
        /// Use Cases Format File Name: [TakeId]_[PatientMedentId]_[DateTime]_[CupId]_[BestViewRank]_[ToothRegion]_[ToothPositions in the ISO FDI tooth numbering system]_[HorizontalAngulationRight[h]/Left[v]]_[VerticalAngulationDistal[d]/Mesial[m]]
        /// Exposure Value	Description
        /// XI	X-Ray Intraoral
        /// </summary>
        [EnumMember(Value = "XI")]
        XrayIntraoral,
        /// <summary>
        /// Use Cases Format File Name: [TakeId]_[PatientMedentId]_[DateTime]_[CupId]_[BestViewRank]_[ToothRegion]_[ToothPositions in the ISO FDI tooth numbering system]_[HorizontalAngulationRight[h]/Left[v]]_[VerticalAngulationDistal[d]/Mesial[m]]
        /// Exposure Value	Description
        /// XV	X-Ray Volume
        /// </summary>
        [EnumMember(Value = "XV")]
        XrayVolume,
        /// <summary>
        /// Use Cases Format File Name: [TakeId]_[PatientMedentId]_[DateTime]
        /// Exposure Value	Description
        /// XC	X-Ray Extraoral Ceph
        /// </summary>
        [EnumMember(Value = "XC")]
        XrayExtraoralCeph,
        /// <summary>
        /// Use Cases Format File Name: [TakeId]_[PatientMedentId]_[DateTime]
        /// Exposure Value	Description
        /// XP	X-Ray Extraoral Panorama
        /// </summary>
        [EnumMember(Value = "XP")]
        XrayExtraoralPanorama,
        /// <summary>
        /// Use Cases Format File Name: [TakeId]_[PatientMedentId]_[DateTime]
        /// Exposure Value	Description
        /// XS	X-Ray Extraoral Sagital
        /// </summary>
        [EnumMember(Value = "XS")]
        XrayExtraoralSagital
    }
}
