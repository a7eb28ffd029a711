/*
 * Maps a pixel value through a gamma-shaped lookup curve described by a LutTransformInfo, and back
 * again. LutTransform goes from stored gray to output intensity, and InvertLutTransform undoes
 * each of its steps in reverse order. Both return the input unchanged when no transform info is
 * given.
 */
namespace Evvovik.Melretra.Filters {
    public class MappingHelper {
        private Evvovik.Api.Common.V2.CoreServices.ILogger _logger;
    
        public MappingHelper(Evvovik.Api.Common.V2.CoreServices.ILogger logger) {
            this._logger = logger;
        }
        /// <summary>
        /// The inverse of LutTransform: it removes offset and slope, takes the 1/gamma root, then
        /// rescales into the gray range. For example, with range 0–255, slope 100, offset 0 and
        /// gamma 2, input 25 gives 0.25, then 0.5, then 127.5, which becomes 127.
        /// </summary>
        private int InvertLutTransform(int pixelValue, LutTransformInfo lutTransform) {
            if ((object)lutTransform == null) {
                    return pixelValue;
            }
            double corrected;
            int totalGrays = lutTransform.TotalGrays;
            int minimumGray = lutTransform.MinimumGray;
            int grayRange = lutTransform.MaximumGray - minimumGray;
            double slope = lutTransform.Slope;
            double offset = lutTransform.Offset;
            double gamma = lutTransform.Gamma;
            double normalized = (pixelValue - offset) / slope;
            if (normalized < 0d) {
                    corrected = 0d;
            }
            else {
                    corrected = System.Math.Pow(normalized, 1d / gamma);
            }
            // The result is clamped to 0..TotalGrays-1, and the int cast truncates.
            double value = System.Math.Max(grayRange * corrected + minimumGray, 0d);
            return (int)System.Math.Min(value, totalGrays - 1d);
        }
        private int LutTransform(int pixelValue, LutTransformInfo lutTransform, int maxGrayOutput) {
            if ((object)lutTransform == null) {
                    return pixelValue;
            }
            _ = lutTransform.TotalGrays;
            double corrected;
            int minimumGray = lutTransform.MinimumGray;
            int grayRange = lutTransform.MaximumGray - minimumGray;
            double slope = lutTransform.Slope;
            double offset = lutTransform.Offset;
            double gamma = lutTransform.Gamma;
            // The pixel is normalized to 0..1 over the gray range, and values below the minimum
            // clamp to 0.
            double normalized = (double)(pixelValue - minimumGray) / (double)grayRange;
            if (normalized < 0d) {
                    corrected = 0d;
            }
            else {
                    corrected = System.Math.Pow(normalized, gamma);
            }
            double value = System.Math.Max(corrected * slope + offset, 0d);
            // The int cast truncates after clamping to 0..maxGrayOutput, so 25.2 becomes 25.
            return (int)System.Math.Min(value, (double)maxGrayOutput);
        }
    }
}
