namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds (some) metadata information associated with a raster image object.
    /// </summary>
    public class RasterImageUpdateInfo
    {
        /// <summary>
        /// Sets the associated image initial rotation value in degree. Can be null.
        /// </summary>
        public double? Rotation { get; set; }

        /// <summary>
        /// Holds anatomic regions for a raster image.
        /// </summary>
        public AnatomicRegionsUpdateInfo AnatomicRegions { get; set; }
    }
}
