using System;
using CyUSB;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost
{
    /// <summary>
    /// Transfers on an endpoint that report a failure, with the endpoint's status, instead of throwing.
    /// </summary>
    internal static class CyUsbEndPointExtensions
    {
        // The status a transfer leaves when the device is no longer there.
        private const uint STATUS_DEVICE_NOT_CONNECTED = 0xC000009D;
        private const uint USBD_STATUS_DEVICE_GONE = 0xC0007000;
        private const uint ERROR_DEVICE_NOT_CONNECTED = 1167;

        private static readonly CyUsbStreamer Streamer = new CyUsbStreamer();

        /// <summary>
        /// One transfer of up to len bytes; len becomes the number of bytes moved, 0 when the transfer threw.
        /// </summary>
        public static bool SafeXferData(this CyUSBEndPoint endPoint, ref byte[] buffer, ref int len)
        {
            try
            {
                return endPoint.XferData(ref buffer, ref len);
            }
            catch (Exception)
            {
                len = 0;
                return false;
            }
        }

        /// <summary>
        /// Reads len bytes through the streamer; len becomes the number of bytes read.
        /// </summary>
        public static bool StreamXferData(this CyUSBEndPoint endPoint, ref byte[] buffer, ref int len)
        {
            return Streamer.Read(endPoint, buffer, ref len);
        }

        /// <summary>
        /// Whether the endpoint's last transfer failed because the device is gone.
        /// </summary>
        public static bool IsEndpointGone(this CyUSBEndPoint endPoint)
        {
            return endPoint.NtStatus == STATUS_DEVICE_NOT_CONNECTED || endPoint.UsbdStatus == USBD_STATUS_DEVICE_GONE ||
                   endPoint.LastError == ERROR_DEVICE_NOT_CONNECTED;
        }
    }
}
