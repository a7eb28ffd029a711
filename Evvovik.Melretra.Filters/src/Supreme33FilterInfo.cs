/*
 * Serializable settings for the Supreme33 filter (sharpness, task, binning and a lookup-table
 * transform), read and written by FilterInfoSerialization.
 */
using System.Xml.Serialization;

namespace Evvovik.Melretra.Filters
{
    public class Supreme33FilterInfo
    {
        public enum TaskName
        {
            General = 0,
            Endodontic = 1,
            Periodontic = 2,
            Restorative = 3,
            Hygiene = 4
        }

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

        /// <summary>
        /// Being static, this key is not written to the XML.
        /// </summary>
        public static string FILTER_KEY = "Evvovik.Melretra.Filters.Supreme33Filter.V1";

        public double Sharpness { get; set; }

        public TaskName Task { get; set; }

        public BinningMode Binning { get; set; }
        public LutTransformInfo LutTransform { get; set; }
    }
}
