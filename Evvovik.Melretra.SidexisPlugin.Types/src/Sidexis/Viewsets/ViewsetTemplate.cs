/*
 * Lays out a viewset: its names, overall width and height, and the viewboxes placed inside it.
 * ViewsetInstance adds a guid to it.
 */
namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets
{
    public class ViewsetTemplate
    {
        public DescriptorInfo DescriptorInfo { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Viewbox[] Viewboxes { get; set; }
    }
}
