using System.Runtime.InteropServices;

#pragma warning disable 1591     // disable warnings for missing XML code comments

namespace Evvovik.Melretra.SidexisPlugin.USBHost
{
    [ StructLayout( LayoutKind.Sequential, Pack = 1 ) ]
    public class UsbDeviceDescriptor
    {
        /// <summary>
        /// Pack = 1 with sequential layout makes this 18 bytes, the size of a standard USB device
        /// descriptor, so it can be copied straight from the raw bytes.
        /// </summary>
        public static readonly int Size = Marshal.SizeOf( typeof( UsbDeviceDescriptor ) );

        public byte Length;
        public byte DescriptorType;
        public short BcdUsb;
        public byte Class;
        public byte SubClass;
        public byte Protocol;
        public byte MaxPacketSize0;
        /// <summary>
        /// Held as signed shorts, so an ID at or above 0x8000 reads as negative and needs masking
        /// with 0xFFFF before it is compared with an int such as MelretraVendorId.
        /// </summary>
        public short VendorID;
        public short ProductID;
        public short BcdDevice;
        public byte ManufacturerStringIndex;
        public byte ProductStringIndex;
        public byte SerialStringIndex;
        public byte ConfigurationCount;
    }
}
