/*
 * Data holder with no logic that gathers what is known about one acquired image: its id and file
 * paths, size and pixel depth, a pixel hash, and the device, sensor, acquisition, LUT, exposure
 * and dose records.
 */
using System;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// An acquired image: its files, geometry and the data of the device and sensor that took it.
    /// </summary>
    public class ImageInfo
    {
        public string Id { get; set; }
        public string ImagePhysicalPath { get; set; }
        public string ImagePreviewPhysicalPath { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// BitsPerPixel and BytesPerPixel are set separately, and nothing here keeps them
        /// consistent.
        /// </summary>
        public int BitsPerPixel { get; set; }
        public int BytesPerPixel { get; set; }
        /// <summary>
        /// Pixel sizes are nullable, so null marks an unknown size, while Width and Height default
        /// to 0.
        /// </summary>
        public double? PixelSizeX { get; set; }
        public double? PixelSizeY { get; set; }
        public HashInfo PixelHash { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public SensorInfo SensorInfo { get; set; }
        public AcquisitionInfo AcquisitionInfo { get; set; }
        public LutInfo LutInfo { get; set; }
        public ExposureQuality ExposureInfo { get; set; }
        public DoseInfo DoseInfo { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
