using System.Collections.Generic;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session
{
    /// <summary>
    /// An image of the session as known to Sidexis: its media guid once stored, its filter,
    /// rotation, regions and the viewset it is placed in.
    /// </summary>
    public class SidexisImageInfo
    {
        public string ImageId { get; set; }
        public string MediaGuid { get; set; }
        public string AssociatedViewsetGuid { get; set; }
        public int Rotation { get; set; }
        public List<string> AnatomicRegions { get; set; }
        public SidexisFilterInfo FilterInfo { get; set; }
        public AccumulatedAcquisitionInfo AccumulatedAcquisitionInfo { get; set; }
        public bool IsStored { get; set; }
        public bool IsStoring { get; set; }

        public void SaveToFile(string path)
        {
            JsonFile.Save(this, path);
        }
    }
}
