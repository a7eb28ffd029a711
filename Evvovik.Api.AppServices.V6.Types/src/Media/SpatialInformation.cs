namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Provides spatial information for a volume.
    /// </summary>
    public class SpatialInformation
    {
        /// <summary>
        /// Rotation center vector.
        /// </summary>
        public Vector3D RotationCenter { get; set; }

        /// <summary>
        /// IncisalPoint vector.
        /// </summary>
        public Vector3D IncisalPoint { get; set; }

        /// <summary>
        /// Origin (top left) of the volume's board in relation to global coordinate system.
        /// </summary>
        public Vector3D Origin { get; set; }
    }
}
