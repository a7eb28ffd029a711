namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Provides simple material information like structureoffset.
    /// </summary>
    public class SimpleMaterialInformation
    {
        /// <summary>
        /// Structure offset of the raster image or volume.
        /// </summary>
        public int StructureOffset { get; set; }
    }
}
