namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts
{
    /// <summary>
    /// A sensor's calibration at one binning, in the orientation the image is turned to before it is calibrated.
    /// </summary>
    public interface ICalibrationInfo
    {
        bool IsBinned { get; }

        string SerialNumber { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// One gain factor per pixel, row by row; 4096 is 1.0.
        /// </summary>
        ushort[] Gains { get; }

        /// <summary>
        /// The indexes (y * Width + x) of the dead pixels.
        /// </summary>
        int[] DeadPixels { get; }
    }
}
