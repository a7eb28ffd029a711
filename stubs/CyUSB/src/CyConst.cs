// Stand-in for the constants class of the vendor's CyUSB library (a .NET layer over the vendor's USB kernel driver,
// which can't be had here): only the members the Velocity USB host calls. The one device the stand-in lists is the
// simulated Velocity interface of SimulatedVelocity.cs, itself a stand-in.
using System;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte TGT_DEVICE = 0x00;
        public const byte REQ_VENDOR = 0x40;
        public const byte DIR_TO_DEVICE = 0x00;
        public const byte DIR_FROM_DEVICE = 0x80;

        internal static Guid CustomerGuid { get; private set; }

        /// <summary>
        /// Selects the device interface class that the next USBDeviceList enumerates: devices of the custom class
        /// given instead of the driver's standard class.
        /// </summary>
        public static void SetCustomerGUID(string classGuid, string customerGuid)
        {
            CustomerGuid = new Guid(customerGuid);
        }
    }
}
