/*
 * A plain settable store behind ICalibrationInfo. CalibrationFactory fills it for both the
 * unbinned and the binned calibration.
 */
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration
{
    internal class CalibrationInfo : ICalibrationInfo
    {
        public bool IsBinned { get; set; }

        public string SerialNumber { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public ushort[] Gains { get; set; }

        public int[] DeadPixels { get; set; }
    }
}
