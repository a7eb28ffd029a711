// Stand-in for the Select filter engine (Evvovik.Melretra.Filters.SelectFilter), which is not in the tree and no
// package serves: only the members the image filter plugin's SelectFilterAdapter calls.
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.ViewFilter;
using FilterStandIns;

namespace Evvovik.Melretra.Filters
{
    public class SelectFilter
    {
        private readonly IFilterUpdater _filterUpdater;
        private SelectFilterInfo _filterInfo;

        public SelectFilter(IFilterUpdater filterUpdater, ILoggerFactory loggerFactory)
        {
            _filterUpdater = filterUpdater;
        }

        /// <summary>
        /// Takes the parameters from SelectFilterInfo XML; the filtered view is then out of date.
        /// </summary>
        public void Restore(string xml)
        {
            _filterInfo = FilterInfoSerialization.DeserializeSelectFilterInfo(xml);
            _filterUpdater.InvalidateFilter();
        }

        /// <summary>
        /// Enhancement picks the unsharp-mask amount (Smooth replaces each pixel by its 3x3 mean, the Edge modes
        /// sharpen more and more), then the LUT transform is applied. The image keeps its size, so Binning is not used.
        /// </summary>
        public void Process(ImageHeader header, byte[] input, byte[] output)
        {
            double amount;
            switch (_filterInfo.Enhancement)
            {
                case SelectFilterInfo.EnhancementMode.Smooth: amount = -1.0; break;
                case SelectFilterInfo.EnhancementMode.EdgeLow: amount = 0.5; break;
                case SelectFilterInfo.EnhancementMode.EdgeHigh: amount = 1.0; break;
                case SelectFilterInfo.EnhancementMode.EdgePro: amount = 1.5; break;
                default: amount = 0.0; break;
            }
            var lut = _filterInfo.LutTransform;
            GrayPipeline.Process(header, input, output, amount,
                lut?.MinimumGray ?? 0, lut?.MaximumGray ?? 1, lut?.Gamma ?? 1, lut?.Slope ?? 1, lut?.Offset ?? 0);
        }
    }
}
