/*
 * Holds what IDevice.ReadImage returns: the bitmap, the sensor that produced it, the binning mode
 * and device metadata as string pairs.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition
{
    public class ReadImageResult
    {
        public BitmapSource ImageBitmapSource;
        public SensorInfo SensorInfo;
        public BinningMode BinningMode;
        public Dictionary<string, string> DeviceMetadata;
    }
}
