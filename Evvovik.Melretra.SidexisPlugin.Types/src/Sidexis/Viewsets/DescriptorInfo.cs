/*
 * Holds the logical, short and verbose names of a viewset or a viewbox.
 */
namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets
{
    public class DescriptorInfo
    {
        public string LogicalName { get; set; }
        public string ShortName { get; set; }
        public string VerboseName { get; set; }
    }
}
