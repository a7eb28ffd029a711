/*
 * Data for creating a Sidexis image entry: the image id, its anatomic regions and its filter.
 */
using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    public class SidexisImageCreateInfo
    {
        public string ImageId { get; set; }
        public List<string> AnatomicRegions { get; set; }
        public SidexisFilterInfo FilterInfo { get; set; }
    }
}
