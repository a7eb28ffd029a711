/*
 * Parses a sensor's calibration blob into a CalibrationInfo. It first checks the length against
 * the stated size and dead-pixel count and, when a sensor is given, checks that the serial
 * matches. Any failed check is logged and returns null. Dead pixels are turned from x, y pairs
 * into row-major indexes. For a binned request, Bin reduces the unbinned result.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration
{
    /// <summary>
    /// Reads the calibration data of a sensor, taken unbinned, little-endian: the serial (16 ASCII bytes, zero-padded),
    /// ushort width, ushort height, width x height ushort gain factors row by row (4096 = 1.0), ushort count of dead
    /// pixels, then each dead pixel as ushort x, ushort y. For binned images every 2 x 2 block of it becomes one pixel:
    /// the mean of the block's gains, dead when a pixel of the block is.
    /// </summary>
    public class CalibrationFactory : ICalibrationFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CalibrationFactory));

        private const int SerialLength = 16;
        /// <summary>
        /// The serial plus two ushorts gives 16 + 4 = 20 bytes, so the gains start at offset 20.
        /// </summary>
        private const int HeaderLength = SerialLength + 4;

        public ICalibrationInfo CreateCalibrationInfo(byte[] data, bool isBinned, SensorInfo sensorInfo)
        {
            if (data == null || data.Length < HeaderLength)
            {
                Log.Error($"Calibration data too short: {data?.Length} bytes");
                return null;
            }

            // Trimming the zero padding lets the serial compare equal to sensorInfo.SerialNumber.
            var serialNumber = Encoding.ASCII.GetString(data, 0, SerialLength).TrimEnd('\0');
            int width = BitConverter.ToUInt16(data, SerialLength);
            int height = BitConverter.ToUInt16(data, SerialLength + 2);
            // Each gain takes two bytes. For a 2 x 3 calibration the dead-pixel count sits at 20 +
            // 12 = 32.
            var deadCountOffset = HeaderLength + width * height * 2;
            // The first test makes sure the count itself can be read before the second test uses
            // it. The second test needs four bytes per dead pixel. Extra trailing bytes are
            // accepted.
            if (data.Length < deadCountOffset + 2 || data.Length < deadCountOffset + 2 + BitConverter.ToUInt16(data, deadCountOffset) * 4)
            {
                Log.Error($"Calibration data of {data.Length} bytes does not hold a {width} x {height} calibration");
                return null;
            }
            // With no sensor given, the serial is not checked and any calibration is accepted.
            if (sensorInfo != null && sensorInfo.SerialNumber != serialNumber)
            {
                Log.Error($"Calibration data of sensor {serialNumber} does not belong to sensor {sensorInfo.SerialNumber}");
                return null;
            }

            var gains = new ushort[width * height];
            // Copies width * height * 2 bytes straight into the ushort array, two bytes per gain.
            Buffer.BlockCopy(data, HeaderLength, gains, 0, gains.Length * 2);
            var deadPixels = new int[BitConverter.ToUInt16(data, deadCountOffset)];
            for (var i = 0; i < deadPixels.Length; i++)
            {
                var offset = deadCountOffset + 2 + i * 4;
                // The index is y * width + x, so pixel (3, 1) in a 10-wide calibration becomes 13.
                deadPixels[i] = BitConverter.ToUInt16(data, offset + 2) * width + BitConverter.ToUInt16(data, offset);
            }

            var calibrationInfo = new CalibrationInfo
            {
                SerialNumber = serialNumber,
                Width = width,
                Height = height,
                Gains = gains,
                DeadPixels = deadPixels
            };
            return isBinned ? Bin(calibrationInfo) : calibrationInfo;
        }

        private static CalibrationInfo Bin(CalibrationInfo unbinned)
        {
            // Integer halving drops an odd last row or column, so a 5 x 3 calibration becomes 2 x
            // 1.
            int width = unbinned.Width / 2, height = unbinned.Height / 2;
            var gains = new ushort[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var topLeft = 2 * y * unbinned.Width + 2 * x;
                    var sum = unbinned.Gains[topLeft] + unbinned.Gains[topLeft + 1]
                              + unbinned.Gains[topLeft + unbinned.Width] + unbinned.Gains[topLeft + unbinned.Width + 1];
                    // Adding 2 before dividing rounds the block mean to nearest. Gains 4096, 4096,
                    // 4097, 4097 sum to 16386, and (16386 + 2) / 4 = 4097.
                    gains[y * width + x] = (ushort)((sum + 2) / 4);
                }
            }

            // Each dead pixel maps to its block (x / 2, y / 2). Pixels in a dropped odd row or
            // column are filtered out, and Distinct keeps one entry when several dead pixels share
            // a block.
            return new CalibrationInfo
            {
                IsBinned = true,
                SerialNumber = unbinned.SerialNumber,
                Width = width,
                Height = height,
                Gains = gains,
                DeadPixels = unbinned.DeadPixels
                    .Select(i => new { X = i % unbinned.Width / 2, Y = i / unbinned.Width / 2 })
                    .Where(p => p.X < width && p.Y < height)
                    .Select(p => p.Y * width + p.X)
                    .Distinct()
                    .ToArray()
            };
        }
    }
}
