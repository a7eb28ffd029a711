// Stand-in for the Omega filter engine (Evvovik.Filters.Omega.V1.OmegaFilter), which is not in the tree and no
// package serves: only the members the Omega plugin's OmegaFilterAdapter calls.
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Filters.Omega.V1.Types;
using FilterStandIns;

namespace Evvovik.Filters.Omega.V1
{
    public class OmegaFilter
    {
        private readonly IFilterUpdater _filterUpdater;
        private OmegaFilterInfo _filterInfo;

        public OmegaFilter(IFilterUpdater filterUpdater, ILoggerFactory loggerFactory, ISettingsGateway settingsGateway)
        {
            _filterUpdater = filterUpdater;
        }

        /// <summary>
        /// Takes the parameters from OmegaFilterInfo XML; the filtered view is then out of date.
        /// </summary>
        public void Restore(string xml)
        {
            _filterInfo = FilterInfoSerialization.DeserializeOmegaFilterInfo(xml);
            _filterUpdater.InvalidateFilter();
        }

        /// <summary>
        /// Sharpness (0-100) is the unsharp-mask amount in percent, then the LUT transform is applied; a null
        /// LutTransform leaves the grey values as they are.
        /// </summary>
        public void Process(ImageHeader header, byte[] input, byte[] output)
        {
            var lut = _filterInfo.LutTransform;
            GrayPipeline.Process(header, input, output, _filterInfo.Sharpness / 100.0,
                lut?.MinimumGray ?? 0, lut?.MaximumGray ?? 1, lut?.Gamma ?? 1, lut?.Slope ?? 1, lut?.Offset ?? 0);
        }
    }
}
