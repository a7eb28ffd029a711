/*
 * Groups the acquisition settings and the LUT settings for one image; either may be null.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class ImageInfo
    {
        public AcquisitionInfo AcquisitionInfo { get; set; }
        public LutInfo LutInfo { get; set; }
    }
}
