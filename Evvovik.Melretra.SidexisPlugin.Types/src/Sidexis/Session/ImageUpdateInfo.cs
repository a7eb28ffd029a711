using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    /// <summary>
    /// A change of a stored image: its total rotation in degrees and its anatomic regions.
    /// </summary>
    public class ImageUpdateInfo
    {
        public int Rotation { get; set; }
        public List<string> Anatomy { get; set; }
    }
}
