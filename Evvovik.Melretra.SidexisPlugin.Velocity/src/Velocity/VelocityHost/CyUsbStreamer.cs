using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyUSB;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost
{
    /// <summary>
    /// Reads an IN endpoint in transfers of PacketsPerTransfer packets, each waiting up to QueueTimeout ms: a payload
    /// of a known length, or a stream of text messages until cancelled, with up to QueueSize transfers read ahead of
    /// the message handler.
    /// </summary>
    internal class CyUsbStreamer
    {
        public int PacketsPerTransfer { get; set; } = 16;

        public int QueueSize { get; set; } = 4;

        public int QueueTimeout { get; set; } = 1000;

        /// <summary>
        /// Reads len bytes into buffer; len becomes the number read, which is less when a transfer fails or ends short.
        /// </summary>
        public bool Read(CyUSBEndPoint endPoint, byte[] buffer, ref int len)
        {
            var transferSize = PacketsPerTransfer * endPoint.MaxPktSize;
            var read = 0;
            while (read < len)
            {
                var size = Math.Min(transferSize, len - read);
                var transfer = new byte[size];
                var success = endPoint.SafeXferData(ref transfer, ref size);
                Buffer.BlockCopy(transfer, 0, buffer, read, size);
                read += size;
                if (!success || size < transfer.Length)
                {
                    break;
                }
            }
            var complete = read == len;
            len = read;
            return complete;
        }

        /// <summary>
        /// Passes each transfer's bytes, as ASCII text, to onMessage until cancelled or the device is gone.
        /// </summary>
        public void StreamUntilCancelled(CyUSBEndPoint endPoint, CancellationToken cancellationToken, Action<string> onMessage)
        {
            var transfers = new BlockingCollection<string>(QueueSize);
            var handler = Task.Run(() =>
            {
                foreach (var message in transfers.GetConsumingEnumerable())
                {
                    onMessage(message);
                }
            });

            endPoint.TimeOut = (uint)QueueTimeout;
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var size = PacketsPerTransfer * endPoint.MaxPktSize;
                    var transfer = new byte[size];
                    if (endPoint.SafeXferData(ref transfer, ref size) && size > 0)
                    {
                        transfers.Add(Encoding.ASCII.GetString(transfer, 0, size), cancellationToken);
                    }
                    else if (endPoint.IsEndpointGone())
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            transfers.CompleteAdding();
            handler.Wait();
        }
    }
}
