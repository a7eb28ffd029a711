using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     DTO class wrapper for the ID_DATA_SYNERGY_CONFIGURATION structure.
    /// </summary>
    public class IdConfigurationDto : DtoBase<ID_DATA_SYNERGY_CONFIGURATION>
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="idConfiguration"> </param>
        public IdConfigurationDto(ID_DATA_SYNERGY_CONFIGURATION idConfiguration)
        {
            // Base holds the struct by value, so later changes to the caller's copy are not seen
            // here and the reverse.
            Base = idConfiguration;
        }

        /// <summary>
        ///     17 EEPROM values used for Synergy, future Synergy versions, and for CALRONOR.
        /// </summary>
        public byte[] SensorSettings
        {
            // Returns the struct's array reference itself, so changing its elements changes Base
            // without using the setter.
            get => Base.SensorSettings;
            set => Base.SensorSettings = value;
        }

        /// <summary>
        ///     Signed number representing Gain Correction value.
        /// </summary>
        public byte GainCorrection
        {
            get => Base.GainCorrection;

            set => Base.GainCorrection = value;
        }

        /// <summary>
        ///     Unsigned number representing the width of the optical black calibration region.
        /// </summary>
        public ushort OpWidth
        {
            // Width and height here describe the calibration region, not the image size in
            // IdPermanentDto.
            get => Base.OpWidth;

            set => Base.OpWidth = value;
        }

        /// <summary>
        ///     Unsigned number representing the height of the optical black calibration region.
        /// </summary>
        public ushort OpHeight
        {
            get => Base.OpHeight;

            set => Base.OpHeight = value;
        }

        /// <summary>
        ///     1 byte used to indicated button, trigger, etc.
        /// </summary>
        public byte EventDetectType
        {
            get => Base.EventDetectType;

            set => Base.EventDetectType = value;
        }
    }
}
