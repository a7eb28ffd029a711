using System;
using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;

namespace Evvovik.Melretra.SidexisPlugin.USBHost.Contracts
{
    /// <summary>
    /// The calls the Synergy device makes on its USB connection (implemented by SynergyUsbDevice).
    /// </summary>
    public interface ISynergyUsbDevice
    {
        String DevicePath { get; }

        Boolean Open(String devicePath);

        void Close();

        Boolean WriteRequest(MelretraTypes.USB_REQUEST request, Int32 timeoutMs);

        Int32 ReadPipe(ref Byte[] buffer, Int32 timeoutMs);

        Boolean WritePipe(Byte[] buffer, Int32 timeoutMs);

        void SetMaximumBulkTransferSize(UInt32 maxSize);

        Boolean WaitForStatus(ref MelretraTypes.USB_STATUS status, Int32 timeoutMs);

        String GetLastErrorMessage();
    }
}
