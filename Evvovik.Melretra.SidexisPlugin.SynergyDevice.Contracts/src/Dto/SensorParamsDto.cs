/*
 * Groups the USB parameters, dark-frame type and processing parameters into one object; the two
 * object properties start out null.
 */
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    public class SensorParamsDto
    {
        public UsbParamsDto UsbParams { get; set; }

        public int DarkFrameType { get; set; }

        public ProcessingDto Processing { get; set; }
    }
}
