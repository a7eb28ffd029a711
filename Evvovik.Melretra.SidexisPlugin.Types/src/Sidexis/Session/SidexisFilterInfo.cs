using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Newtonsoft.Json;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    /// <summary>
    /// A filter by key with its parameters. The parameter class belongs to the key; its enums are
    /// those of the filter libraries, so values pass to the filters unchanged.
    /// </summary>
    public class SidexisFilterInfo
    {
        public class FilterParamBase
        {
            public LutInfo LutTransform { get; set; }
        }

        public class SelectFilterParam : FilterParamBase
        {
            public static readonly string FILTER_KEY = SelectFilterInfo.FILTER_KEY;

            public SelectFilterInfo.EnhancementMode Enhancement { get; set; }
            public SelectFilterInfo.BinningMode Binning { get; set; }
        }

        public class SupremeFilterParam : FilterParamBase
        {
            public static readonly string FILTER_KEY = Supreme33FilterInfo.FILTER_KEY;

            public Supreme33FilterInfo.TaskName Task { get; set; }
            public Supreme33FilterInfo.BinningMode Binning { get; set; }
            public double Sharpness { get; set; }
        }

        public class OmegaFilterParam : FilterParamBase
        {
            public static readonly string FILTER_KEY = OmegaFilterInfo.FILTER_KEY;

            public OmegaFilterInfo.OmegaFilterParamSettings OmegaParam { get; set; }
            public int Sharpness { get; set; }
        }

        public string FilterKey { get; set; }

        /// <summary>
        /// Written to JSON with its class name, so that a saved filter reads back as the same
        /// parameter class.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public FilterParamBase FilterParameter { get; set; }
    }
}
