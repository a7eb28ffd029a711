// Stand-in for the endpoint classes of the vendor's CyUSB library: only the members the Velocity USB host calls.
// Transfers go to the simulated Velocity interface (a stand-in, see SimulatedVelocity.cs). A failed transfer leaves
// the status a real one leaves: after a timeout or Abort NtStatus is STATUS_CANCELLED and UsbdStatus
// USBD_STATUS_CANCELED (LastError ERROR_SEM_TIMEOUT or ERROR_OPERATION_ABORTED); once the device is unplugged or the
// handle closed NtStatus is STATUS_DEVICE_NOT_CONNECTED, UsbdStatus USBD_STATUS_DEVICE_GONE and LastError
// ERROR_DEVICE_NOT_CONNECTED; a request the device refuses stalls (UsbdStatus USBD_STATUS_STALL_PID).
using System.Threading;

namespace CyUSB
{
    public class CyUSBEndPoint
    {
        internal enum Outcome { Success, TimedOut, Aborted, Gone, Stalled }

        private int _aborts;

        internal CyUSBEndPoint(CyUSBDevice device, byte address, int maxPktSize)
        {
            Device = device;
            Address = address;
            MaxPktSize = maxPktSize;
        }

        internal CyUSBDevice Device { get; }

        public byte Address { get; }

        public int MaxPktSize { get; }

        /// <summary>
        /// Milliseconds a transfer waits for the device.
        /// </summary>
        public uint TimeOut { get; set; } = 10000;

        public uint NtStatus { get; private set; }

        public uint UsbdStatus { get; private set; }

        public uint LastError { get; private set; }

        /// <summary>
        /// Number of Abort calls so far; a waiting transfer ends when it changes.
        /// </summary>
        internal int Aborts => Volatile.Read(ref _aborts);

        /// <summary>
        /// Ends the transfers waiting on this endpoint.
        /// </summary>
        public bool Abort()
        {
            Interlocked.Increment(ref _aborts);
            Device.Velocity.Wake();
            return true;
        }

        /// <summary>
        /// Clears the endpoint's halt; the simulated device keeps no halt, so there is nothing to clear.
        /// </summary>
        public bool Reset()
        {
            return true;
        }

        /// <summary>
        /// Writes len bytes of buf to an OUT endpoint, or reads up to len bytes into buf from an IN endpoint; len
        /// becomes the number of bytes moved.
        /// </summary>
        public virtual bool XferData(ref byte[] buf, ref int len)
        {
            return Finish(Device.Velocity.Transfer(this, buf, ref len));
        }

        internal bool Finish(Outcome outcome)
        {
            switch (outcome)
            {
                case Outcome.Success:
                    SetStatus(0, 0, 0);
                    break;
                case Outcome.TimedOut:
                    SetStatus(0xC0000120, 0xC0010000, 121);
                    break;
                case Outcome.Aborted:
                    SetStatus(0xC0000120, 0xC0010000, 995);
                    break;
                case Outcome.Gone:
                    SetStatus(0xC000009D, 0xC0007000, 1167);
                    break;
                default:
                    SetStatus(0xC0000001, 0xC0000004, 31);
                    break;
            }
            return outcome == Outcome.Success;
        }

        private void SetStatus(uint ntStatus, uint usbdStatus, uint lastError)
        {
            NtStatus = ntStatus;
            UsbdStatus = usbdStatus;
            LastError = lastError;
        }
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        internal CyControlEndPoint(CyUSBDevice device)
            : base(device, 0x00, 512)
        {
        }

        public byte Target { get; set; }

        public byte ReqType { get; set; }

        public byte Direction { get; set; }

        public byte ReqCode { get; set; }

        public ushort Value { get; set; }

        public ushort Index { get; set; }

        /// <summary>
        /// Sends the set-up request of Target, ReqType, Direction, ReqCode, Value and Index with a data stage of len
        /// bytes of buf; len becomes the number of bytes moved.
        /// </summary>
        public override bool XferData(ref byte[] buf, ref int len)
        {
            return Finish(Device.Velocity.ControlTransfer(this, buf, ref len));
        }
    }

    public class CyInterruptEndPoint : CyUSBEndPoint
    {
        internal CyInterruptEndPoint(CyUSBDevice device, byte address, int maxPktSize)
            : base(device, address, maxPktSize)
        {
        }
    }
}
