// Stand-in helper shared by the filter engine stand-ins (Evvovik.Filters.Omega.V1 and
// Evvovik.Melretra.Filters.ImageFilters.V1, linked into both): the pixel arithmetic of the missing engines.
using System;
using Evvovik.Api.Common.V2.ViewFilter;

namespace FilterStandIns
{
    internal static class GrayPipeline
    {
        /// <summary>
        /// For each 16-bit grey pixel p (little-endian, rows header.Stride bytes apart):
        ///   v = p + amount * (p - mean of the 3x3 neighbourhood, edges replicated)   (amount > 0 sharpens, -1 gives the mean)
        ///   n = (v - minGray) / (maxGray - minGray);  out = (n &lt; 0 ? 0 : n^gamma) * slope + offset
        /// rounded and clamped to [0, header.MaxGrayValue]. Slope -65535 and offset 65535 over 0..65535 give 65535 - p.
        /// </summary>
        public static void Process(ImageHeader header, byte[] input, byte[] output, double amount,
            int minGray, int maxGray, double gamma, double slope, double offset)
        {
            for (int y = 0; y < header.Height; y++)
            {
                for (int x = 0; x < header.Width; x++)
                {
                    double sum = 0;
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                            sum += Read(header, input, Math.Min(Math.Max(x + dx, 0), header.Width - 1), Math.Min(Math.Max(y + dy, 0), header.Height - 1));
                    int p = Read(header, input, x, y);
                    double normalized = (p + amount * (p - sum / 9) - minGray) / (maxGray - minGray);
                    double value = (normalized < 0 ? 0 : Math.Pow(normalized, gamma)) * slope + offset;
                    int result = (int)Math.Round(Math.Min(Math.Max(value, 0), header.MaxGrayValue));
                    int index = y * header.Stride + 2 * x;
                    output[index] = (byte)result;
                    output[index + 1] = (byte)(result >> 8);
                }
            }
        }

        private static int Read(ImageHeader header, byte[] data, int x, int y)
        {
            int index = y * header.Stride + 2 * x;
            return data[index] | (data[index + 1] << 8);
        }
    }
}
