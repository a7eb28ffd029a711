namespace Evvovik.Api.Common.V2.Media
{
    /// <summary>
    /// The classification of a media type.
    /// </summary>
    public enum MediaClassification
    {
    }
}
