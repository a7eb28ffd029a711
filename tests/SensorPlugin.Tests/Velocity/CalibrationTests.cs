/*
 * Builds calibration bytes in the layout the sensor sends and checks both the factory that parses
 * them and the calibrator that applies them to tiny raw images. The factory turns the bytes into a
 * calibration object or null, and the first test applies gain correction, dead-pixel filling and
 * spot removal to one image in that order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;
using Xunit;

namespace SensorPlugin.Tests.Velocity
{
    /// <summary>
    /// The calibration of read images (which needs WPF to run in the service) on small pixel arrays.
    /// </summary>
    public class CalibrationTests
    {
        /// <summary>A 4 x 2 calibration of sensor S1 with one dead pixel at (3, 1), as the sensor sends it.</summary>
        private static byte[] CalibrationData(params ushort[] gains)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The layout is a 16-byte serial padded with zero bytes, width and height as
                // little-endian ushorts, one gain per pixel row by row, then a count of 1 and the
                // coordinates 3 and 1. With 8 gains this makes 16 + 4 + 16 + 6 = 42 bytes.
                writer.Write(Encoding.ASCII.GetBytes("S1".PadRight(16, '\0')));
                writer.Write((ushort)4);
                writer.Write((ushort)2);
                Array.ForEach(gains, writer.Write);
                writer.Write((ushort)1);
                writer.Write((ushort)3);
                writer.Write((ushort)1);
                writer.Flush();
                return stream.ToArray();
            }
        }

        [Fact]
        public void Calibration_UndoesTheGains_AndFillsDeadPixelsAndSpots()
        {
            // The expected all-100 image needs 50 at gain 8192 and 200 at gain 2048 to end at 100,
            // as value × gain / 4096 gives. Index 7, which is (3, 1), is the dead pixel at 0, and
            // the 4000 at index 5 is the spot.
            var info = new CalibrationFactory().CreateCalibrationInfo(CalibrationData(4096, 8192, 4096, 4096, 4096, 4096, 2048, 4096), false, null);
            var image = new RawImage { Depth = 12, Width = 4, Height = 2, Stride = 8, Pixels = new ushort[] { 100, 50, 100, 100, 100, 4000, 200, 0 } };
            var calibrator = new Calibrator();

            calibrator.ApplyGainCorrection(image, info);
            calibrator.ApplyPixelCorrection(image, info);
            calibrator.ApplySpotRemover(image, 0.05f);

            Assert.Equal(Enumerable.Repeat((ushort)100, 8), image.Pixels);
        }

        [Fact]
        public void CalibrationFactory_BinsTheCalibration_AndRefusesAnotherSensorsOrShortData()
        {
            var data = CalibrationData(4096, 8192, 2048, 4096, 4096, 4096, 4096, 4096);
            var factory = new CalibrationFactory();

            // Binning averages each 2 x 2 block of the 4 x 2 gains: (4096 + 8192 + 4096 + 4096) /
            // 4 = 5120 and (2048 + 4096 + 4096 + 4096) / 4 = 3584, and the dead pixel (3, 1) falls
            // into block 1.
            var binned = factory.CreateCalibrationInfo(data, true, new SensorInfo { SerialNumber = "S1" });
            Assert.Equal(new ushort[] { 5120, 3584 }, binned.Gains);
            Assert.Equal(new[] { 1 }, binned.DeadPixels);
            Assert.Null(factory.CreateCalibrationInfo(data, false, new SensorInfo { SerialNumber = "S2" }));
            // Thirty bytes end inside the gains, which start at byte 20.
            Assert.Null(factory.CreateCalibrationInfo(data.Take(30).ToArray(), false, null));
        }
    }
}
