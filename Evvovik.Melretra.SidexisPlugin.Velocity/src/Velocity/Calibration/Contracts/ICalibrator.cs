namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts
{
    /// <summary>
    /// Calibrates a raw image in place.
    /// </summary>
    public interface ICalibrator
    {
        /// <summary>
        /// Multiplies every pixel by its gain factor.
        /// </summary>
        void ApplyGainCorrection(RawImage image, ICalibrationInfo calibrationInfo);

        /// <summary>
        /// Replaces every dead pixel by the mean of its live neighbours.
        /// </summary>
        void ApplyPixelCorrection(RawImage image, ICalibrationInfo calibrationInfo);

        /// <summary>
        /// Replaces every pixel that stands out from the median of its neighbours by more than the threshold (a
        /// fraction of the full scale) by that median.
        /// </summary>
        void ApplySpotRemover(RawImage image, float threshold);
    }
}
