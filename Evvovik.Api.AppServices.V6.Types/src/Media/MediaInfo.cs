namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Provides meta info about a media available on the device.
    /// </summary>
    public class MediaInfo
    {
        /// <summary>
        /// Gets or sets image index starting at 1 of a scan with multiple images.
        /// </summary>
        public int ImageNumber { get; set; }

        /// <summary>
        /// Gets or sets media id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets hashcode of containing folder.
        /// </summary>
        public long ContainerHash { get; set; }

        /// <summary>
        /// Gets or sets (relative) hash code of xml or dat file path.
        /// </summary>
        public string MediaHash { get; set; }

        /// <summary>
        /// Gets or sets media name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets media creation timestamp.
        /// </summary>
        public DateTime CreationTimeStamp { get; set; }

        /// <summary>
        /// Gets or sets media descriptor.
        /// </summary>
        public DescriptorInfo Descriptor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether media is acquired by X-Ray.
        /// </summary>
        public bool IsXRay { get; set; }

        /// <summary>
        /// Gets or sets an array of anatomic regions.
        /// </summary>
        public string[] AnatomicRegions { get; set; }

        /// <summary>
        /// Gets or sets an array of media findings.
        /// </summary>
        public FindingInfo[] Findings { get; set; }

        /// <summary>
        /// Gets or sets the preview image url.
        /// </summary>
        public string PreviewImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the media url.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the media acquisition url.
        /// </summary>
        public string AcquisitionInfoUrl { get; set; }
    }
}
