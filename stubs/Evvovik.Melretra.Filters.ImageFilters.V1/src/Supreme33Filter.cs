// Stand-in for the Supreme33 filter engine (Evvovik.Melretra.Filters.Supreme33Filter), which is not in the tree and
// no package serves: only the members the image filter plugin's Supreme33FilterAdapter calls.
using System.Linq;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using FilterStandIns;

namespace Evvovik.Melretra.Filters
{
    public class Supreme33Filter
    {
        private readonly IFilterUpdater _filterUpdater;
        private readonly ISettingsGateway _settingsGateway;
        private Supreme33FilterInfo _filterInfo;

        public Supreme33Filter(IFilterUpdater filterUpdater, ILoggerFactory loggerFactory, ISettingsGateway settingsGateway)
        {
            _filterUpdater = filterUpdater;
            _settingsGateway = settingsGateway;
        }

        /// <summary>
        /// Takes the parameters from Supreme33FilterInfo XML; the filtered view is then out of date.
        /// </summary>
        public void Restore(string xml)
        {
            _filterInfo = FilterInfoSerialization.DeserializeSupreme33FilterInfo(xml);
            _filterUpdater.InvalidateFilter();
        }

        /// <summary>
        /// The unsharp-mask amount is Sharpness (0-1) times the Task's sharpness (0-100, in percent) from the task
        /// preferences saved under FILTER_KEY, or from SupremeSettings.Default when none are saved; a task without a
        /// preference uses Sharpness alone. Then the LUT transform is applied. The image keeps its size, so Binning is not used.
        /// </summary>
        public void Process(ImageHeader header, byte[] input, byte[] output)
        {
            var settings = _settingsGateway.TryLoad<SensorSettings.SupremeSettings>(Supreme33FilterInfo.FILTER_KEY, SettingsScope.User)
                ?? SensorSettings.SupremeSettings.Default;
            var preference = settings.TaskPreferences.FirstOrDefault(p => (int)p.Task == (int)_filterInfo.Task);
            var lut = _filterInfo.LutTransform;
            GrayPipeline.Process(header, input, output, _filterInfo.Sharpness * (preference?.Sharpness ?? 100) / 100,
                lut?.MinimumGray ?? 0, lut?.MaximumGray ?? 1, lut?.Gamma ?? 1, lut?.Slope ?? 1, lut?.Offset ?? 0);
        }
    }
}
