/*
 * Applies a sensor calibration to a RawImage in place. Gain correction scales each pixel by its
 * fixed-point gain and clamps the result to the image depth. Pixel correction fills dead pixels
 * from their live neighbours. The spot remover replaces outliers with the median of the
 * surrounding 3 x 3 block. Gain and pixel correction first check that the image and calibration
 * sizes match; the spot remover uses no calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration
{
    public class Calibrator : ICalibrator
    {
        private const int GainOne = 4096;

        public void ApplyGainCorrection(RawImage image, ICalibrationInfo calibrationInfo)
        {
            CheckSize(image, calibrationInfo);
            // This is full scale for the depth, so 12 bits gives 4095.
            var maximum = (1 << image.Depth) - 1;
            var pixels = image.Pixels;
            for (var i = 0; i < pixels.Length; i++)
            {
                // A fixed-point multiply with rounding: pixel 1000 with gain 4506 gives (4506000 +
                // 2048) / 4096 = 1100. Results above full scale are clamped to it.
                pixels[i] = (ushort)Math.Min(maximum, (pixels[i] * calibrationInfo.Gains[i] + GainOne / 2) / GainOne);
            }
        }

        public void ApplyPixelCorrection(RawImage image, ICalibrationInfo calibrationInfo)
        {
            CheckSize(image, calibrationInfo);
            // The dead set never changes, so pixels already filled are still left out of later
            // means. A dead pixel with no live neighbour keeps its value.
            var dead = new HashSet<int>(calibrationInfo.DeadPixels);
            foreach (var index in calibrationInfo.DeadPixels)
            {
                var live = Neighbours(image, index).Where(i => !dead.Contains(i)).ToList();
                if (live.Count > 0)
                {
                    image.Pixels[index] = (ushort)Math.Round(live.Average(i => image.Pixels[i]));
                }
            }
        }

        public void ApplySpotRemover(RawImage image, float threshold)
        {
            // Threshold 0.1 at 12 bits gives a limit of 409.5.
            var limit = threshold * ((1 << image.Depth) - 1);
            // Reads come from this copy, so replaced pixels don't feed the medians of later
            // pixels.
            var source = (ushort[])image.Pixels.Clone();
            var neighbourValues = new List<ushort>(8);
            for (var index = 0; index < source.Length; index++)
            {
                neighbourValues.Clear();
                neighbourValues.AddRange(Neighbours(image, index).Select(i => source[i]));
                neighbourValues.Sort();
                // Corner pixels have 3 neighbours, edge pixels 5 and interior pixels 8. With 8
                // values, elements 3 and 4 are averaged with integer division; with an odd count
                // the same middle element is read twice.
                var median = (neighbourValues[(neighbourValues.Count - 1) / 2] + neighbourValues[neighbourValues.Count / 2]) / 2;
                if (Math.Abs(source[index] - median) > limit)
                {
                    image.Pixels[index] = (ushort)median;
                }
            }
        }

        /// <summary>
        /// The indexes of the up to eight pixels around a pixel.
        /// </summary>
        private static IEnumerable<int> Neighbours(RawImage image, int index)
        {
            // Splits the row-major index, so index 13 in a 10-wide image is x 3, y 1.
            int x = index % image.Width, y = index / image.Width;
            for (var ny = Math.Max(0, y - 1); ny <= Math.Min(image.Height - 1, y + 1); ny++)
            {
                for (var nx = Math.Max(0, x - 1); nx <= Math.Min(image.Width - 1, x + 1); nx++)
                {
                    // Skips the pixel itself, so only its neighbours are yielded.
                    if (nx != x || ny != y)
                    {
                        yield return ny * image.Width + nx;
                    }
                }
            }
        }

        private static void CheckSize(RawImage image, ICalibrationInfo calibrationInfo)
        {
            // Only width and height are compared.
            if (image.Width != calibrationInfo.Width || image.Height != calibrationInfo.Height)
            {
                throw new ArgumentException($"A {calibrationInfo.Width} x {calibrationInfo.Height} calibration does not fit a {image.Width} x {image.Height} image");
            }
        }
    }
}
