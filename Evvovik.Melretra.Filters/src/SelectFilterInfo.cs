/*
 * Serializable settings for the Select filter (enhancement, binning and a lookup-table transform),
 * read and written by FilterInfoSerialization.
 */
using System.Xml.Serialization;

namespace Evvovik.Melretra.Filters
{
    public class SelectFilterInfo
    {
        public enum BinningMode
        {
            Unbinned = 0,
            
            Binned2x2 = 1,
            /// <summary>
            /// Lets XML spelled Bined2x2 deserialize to the same value 1 as Binned2x2.
            /// </summary>
            [XmlEnum("Bined2x2")]
            ObsoleteBined2x2 = Binned2x2
        }

        public enum EnhancementMode
        {
            None = 0,
            Smooth = 1,
            EdgeLow = 2,
            EdgeHigh = 3,
            EdgePro = 4
        }

        /// <summary>
        /// Being static, this key is left out of the XML that XmlSerializer writes.
        /// </summary>
        public static string FILTER_KEY = "Evvovik.Melretra.Filters.SelectFilter.V1";

        public EnhancementMode Enhancement { get; set; }

        public BinningMode Binning { get; set; }

        public LutTransformInfo LutTransform { get; set; }
    }
}
