namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// A vector in the global coordinate system.
    /// </summary>
    public class Vector3D
    {
    }
}
