// Stand-in for the device list of the vendor's CyUSB library: only the members the Velocity USB host calls. It lists
// the simulated Velocity interface (a stand-in, see SimulatedVelocity.cs) while that is plugged in, and nothing else.
using System.Collections;
using System.Collections.Generic;

namespace CyUSB
{
    public class USBDeviceList : IEnumerable<USBDevice>
    {
        /// <summary>
        /// Mask bit of the devices bound to the vendor's own driver, the only kind the stand-in has.
        /// </summary>
        private const byte DevicesCyUsb = 0x01;

        private readonly List<USBDevice> _devices = new List<USBDevice>();

        /// <summary>
        /// Opens a handle on every present device of the kinds in the mask that belongs to the interface class
        /// chosen with CyConst.SetCustomerGUID.
        /// </summary>
        public USBDeviceList(byte deviceMask)
        {
            var velocity = SimulatedVelocity.Current;
            if (velocity != null && (deviceMask & DevicesCyUsb) != 0 && CyConst.CustomerGuid == SimulatedVelocity.InterfaceGuid)
            {
                _devices.Add(new CyFX3Device(velocity));
            }
        }

        public IEnumerator<USBDevice> GetEnumerator()
        {
            return _devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
