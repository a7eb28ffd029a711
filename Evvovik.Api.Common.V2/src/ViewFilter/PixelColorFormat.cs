namespace Evvovik.Api.Common.V2.ViewFilter
{
    /// <summary>
    /// The pixel format of an image; MONO16 is another name for Gray16.
    /// </summary>
    public enum PixelColorFormat
    {
        Gray16,
        MONO16 = Gray16
    }
}
