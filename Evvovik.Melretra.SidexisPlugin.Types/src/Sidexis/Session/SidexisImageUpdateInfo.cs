/*
 * Holds an image update: an integer rotation and a list of anatomic region names.
 */
using System.Collections.Generic;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    public class SidexisImageUpdateInfo
    {
        public int Rotation { get; set; }
        public List<string> AnatomicRegions { get; set; }
    }
}
