namespace Evvovik.Api.Common.V2.Media
{
    /// <summary>
    /// The category of a media type.
    /// </summary>
    public enum MediaCategory
    {
    }
}
