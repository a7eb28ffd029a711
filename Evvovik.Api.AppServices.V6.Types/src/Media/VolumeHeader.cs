namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the header of a volume.
    /// </summary>
    public class VolumeHeader
    {
    }
}
