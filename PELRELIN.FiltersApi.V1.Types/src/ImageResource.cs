using System;

namespace PELRELIN.FiltersApi.V1.Types
{
    public class ImageResource
    {
        /// <summary>
        /// Url is where the image's media is read; the resource can be used until Expires.
        /// </summary>
        public string Id { get; set; }
        public string MediaType { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime Expires { get; set; }
        public string Url { get; set; }
        public ModalitySession ModalitySession { get; set; }
        public ImageInfo ImageInfo { get; set; }
    }
}
