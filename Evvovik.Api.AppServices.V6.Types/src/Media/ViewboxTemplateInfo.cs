/*
 * Describes one viewbox of a viewset template: its position and size, the anatomic regions and
 * desired media it expects, its sensor orientation and its place in the order.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the viewbox information of a viewset template.
    /// </summary>
    public class ViewboxTemplateInfo
    {
        public double Height { get; set; }

        public double Width { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        /// <summary>
        /// As an array property it is null until set.
        /// </summary>
        public string[] AnatomicRegions { get; set; }

        public DescriptorInfo DesiredMediaDescriptor { get; set; }

        public IntraoralSensorOrientation SensorOrientation { get; set; }

        public int OrderPosition { get; set; }
    }
}
