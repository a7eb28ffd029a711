using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets
{
    /// <summary>
    /// One box of a viewset: position and size relative to the viewset, the expected image and,
    /// in an instance, the image placed in it. SensorRotation is in degrees.
    /// </summary>
    public class Viewbox
    {
        public string[] AnatomicRegions { get; set; }
        public DescriptorInfo DescriptorInfo { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int OrderPosition { get; set; }
        public int SensorRotation { get; set; }
        public Guid? AssociatedImageGuid { get; set; }
    }
}
