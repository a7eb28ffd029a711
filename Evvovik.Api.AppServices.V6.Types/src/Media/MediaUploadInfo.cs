namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Is returned as part of the <see cref="Evvovik.Api.AppServices.V6.IMediaAcquisitionProvider.PrepareMediaUpload"/> method.
    /// </summary>
    public class MediaUploadInfo
    {
        /// <summary>
        /// The url to upload the media to.
        /// </summary>
        public string UploadUrl { get; set; }
    }
}
