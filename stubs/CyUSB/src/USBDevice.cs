// Stand-in for the device classes of the vendor's CyUSB library: only the members the Velocity USB host calls. Each
// object is one open handle on the simulated Velocity interface (a stand-in, see SimulatedVelocity.cs); all handles
// on one plug-in share that device's state, as handles on one real device do.
using System;
using System.Linq;

namespace CyUSB
{
    public class USBDevice : IDisposable
    {
        internal USBDevice(string path, ushort vendorId, ushort productId, string name, string manufacturer, string serialNumber)
        {
            Path = path;
            VendorID = vendorId;
            ProductID = productId;
            Name = name;
            FriendlyName = name;
            Manufacturer = manufacturer;
            SerialNumber = serialNumber;
        }

        public string Path { get; }

        public ushort VendorID { get; }

        public ushort ProductID { get; }

        public string Name { get; }

        public string FriendlyName { get; }

        public string Manufacturer { get; }

        public string SerialNumber { get; }

        internal bool IsClosed { get; private set; }

        /// <summary>
        /// Closes the handle: transfers still waiting on its endpoints end, and later ones fail.
        /// </summary>
        public void Dispose()
        {
            IsClosed = true;
            (this as CyUSBDevice)?.Velocity.Wake();
        }
    }

    public class CyUSBDevice : USBDevice
    {
        internal CyUSBDevice(SimulatedVelocity velocity)
            : base(SimulatedVelocity.DevicePath, SimulatedVelocity.VendorId, SimulatedVelocity.ProductId,
                   "Velocity USB interface (simulated)", "Simulated device", SimulatedVelocity.InterfaceSerialNumber)
        {
            Velocity = velocity;
            ControlEndPt = new CyControlEndPoint(this);
            EndPoints = new[]
            {
                ControlEndPt,
                new CyUSBEndPoint(this, SimulatedVelocity.CommandEndpoint, SimulatedVelocity.BulkPacketSize),
                new CyUSBEndPoint(this, SimulatedVelocity.ResponseEndpoint, SimulatedVelocity.BulkPacketSize),
                new CyUSBEndPoint(this, SimulatedVelocity.DataEndpoint, SimulatedVelocity.BulkPacketSize),
                new CyInterruptEndPoint(this, SimulatedVelocity.StatusEndpoint, SimulatedVelocity.StatusPacketSize)
            };
        }

        internal SimulatedVelocity Velocity { get; }

        /// <summary>
        /// The control endpoint first, then the interface's endpoints.
        /// </summary>
        public CyUSBEndPoint[] EndPoints { get; }

        public CyControlEndPoint ControlEndPt { get; }

        public bool bSuperSpeed => true;

        public bool bHighSpeed => false;

        /// <summary>
        /// Device release number from the device descriptor: the interface firmware version, major in the high byte.
        /// </summary>
        public ushort BcdDevice => SimulatedVelocity.FirmwareVersion;

        /// <summary>
        /// The endpoint with the given address, or null when the interface has none.
        /// </summary>
        public CyUSBEndPoint EndPointOf(byte address)
        {
            return EndPoints.FirstOrDefault(e => e.Address == address);
        }
    }

    public class CyFX3Device : CyUSBDevice
    {
        internal CyFX3Device(SimulatedVelocity velocity)
            : base(velocity)
        {
        }
    }
}
