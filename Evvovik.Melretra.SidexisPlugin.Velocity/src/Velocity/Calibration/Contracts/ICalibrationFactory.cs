using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts
{
    public interface ICalibrationFactory
    {
        /// <summary>
        /// Reads the calibration data a sensor sends, for images taken binned or not. Returns null for data that can't
        /// be read or that belongs to another sensor than the one given (none given: any).
        /// </summary>
        ICalibrationInfo CreateCalibrationInfo(byte[] data, bool isBinned, SensorInfo sensorInfo);
    }
}
