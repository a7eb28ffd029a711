namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Rotation of sensor for intraoral media.
    /// </summary>
    public enum IntraoralSensorOrientation
    {
        /// <summary>
        /// Angle 0 rad
        /// </summary>
        Rad0 = 0,

        /// <summary>
        /// Angle 90° / HALF_PI / 0.5π / 1.57 rad / 90° = π * 0.5 rad
        /// </summary>
        Rad90 = 1,

        /// <summary>
        /// Angle 180° / PI / 3.14 rad / 180° = π rad
        /// </summary>
        Rad180 = 2,

        /// <summary>
        /// Angle 270° / TWO_THIRD_PI / 4.71 rad / 270° = 1.5π rad
        /// </summary>
        Rad270 = 3
    }
}
