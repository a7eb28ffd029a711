using System;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;

namespace Evvovik.Melretra.SidexisPlugin.Types.Filters
{
    /// <summary>
    /// A stored filter image, addressed by its id until it expires.
    /// </summary>
    public class ImageResource
    {
        public string Id { get; set; }
        public string MediaType { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime Expires { get; set; }
        public string ImagePhysicalPath { get; set; }
        public ModalitySession ModalitySession { get; set; }
        public ImageInfo ImageInfo { get; set; }
    }
}
