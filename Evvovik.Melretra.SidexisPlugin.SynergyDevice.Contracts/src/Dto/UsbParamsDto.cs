using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    /// Status flag values for image trigger mode selection.
    /// </summary>
    public enum TriggerMode
    {
        /// <summary>
        /// Defines a constant for internal trigger.
        /// </summary>
        Internal,

        /// <summary>
        /// Defines a constant for external trigger.
        /// </summary>
        External,
    }

    /// <summary>
    /// DTO class wrapper for the USB_PARAMS structure.
    /// </summary>
    public class UsbParamsDto : DtoBase<USB_PARAMS>
    {
        /// <summary>
        ///     C'tor
        /// </summary>
        /// <param name="usbParams">USB Parameters</param>
        public UsbParamsDto(USB_PARAMS usbParams)
        {
            Base = usbParams;
        }

        /// <summary>
        ///     Exposure:  cannot be &lt; 19 and not be &lt; CalculatedMinimumExposure
        /// </summary>
        public ushort IntegrationTime
        {
            get => Base.IntegrationTime;

            set => Base.IntegrationTime = value;
        }

        /// <summary>
        ///     Reset:  cannot be &lt; 19 and not be &lt; CalculatedMinimumReset
        /// </summary>
        public ushort ResetTime
        {
            get => Base.ResetTime;

            set => Base.ResetTime = value;
        }

        /// <summary>
        ///     TS Only
        /// </summary>
        public TriggerMode TrigMode
        {
            // Only 0xF0 reads as External; any other raw byte, including 0xE1 and 0, reads as
            // Internal.
            get => Base.TrigMode == 0xF0
                ? TriggerMode.External
                : TriggerMode.Internal;

            // Writes 0xE1 for Internal, so a raw value other than 0xF0 or 0xE1 is replaced after a
            // round trip.
            set => Base.TrigMode = value == TriggerMode.External
                ? (byte)0xF0
                : (byte)0xE1;
        }

        /// <summary>
        ///     TS Only
        /// </summary>
        public BinningMode BinnedMode
        {
            // Only 0xF0 means Binned; every other raw byte reads as Unbinned.
            get => Base.BinnedMode == 0xF0
                ? BinningMode.Binned
                : BinningMode.Unbinned;

            set => Base.BinnedMode = value == BinningMode.Binned
                ? (byte)0xF0
                : (byte)0xE1;
        }
    }
}
