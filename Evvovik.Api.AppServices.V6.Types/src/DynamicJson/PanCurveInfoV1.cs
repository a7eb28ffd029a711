namespace Evvovik.Api.AppServices.V6.Types.DynamicJson
{
    using System.Collections.Generic;

    /// <summary>
    /// Root for the DynamicJson section "PanCurveInfoV1".
    /// </summary>
    public class PanCurveInfoV1
    {
        /// <summary>
        /// The list of pan curves.
        /// </summary>
        public List<PanCurve> PanCurves { get; set; }

        /// <summary>
        /// The headpose.
        /// </summary>
        public HeadPose HeadPose { get; set; }
    }

    /// <summary>
    /// A pan curve.
    /// </summary>
    public class PanCurve
    {
        /// <summary>
        /// The guid of the pan curve.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The thickness of the pan curve.
        /// </summary>
        public double Thickness { get; set; }

        /// <summary>
        /// The z-rotation of the pan curve.
        /// </summary>
        public double RotationZ { get; set; }

        /// <summary>
        /// The x-translation of the pan curve.
        /// </summary>
        public double TranslationX { get; set; }

        /// <summary>
        /// The y-translation of the pan curve.
        /// </summary>
        public double TranslationY { get; set; }

        /// <summary>
        /// The points defining the pan curve.
        /// </summary>
        public List<List<double>> Points { get; set; }
    }

    /// <summary>
    /// A pose.
    /// </summary>
    public class HeadPose
    {
        /// <summary>
        /// The roll in degree.
        /// </summary>
        public double Roll { get; set; }

        /// <summary>
        /// The pitch in degree.
        /// </summary>
        public double Pitch { get; set; }

        /// <summary>
        /// The yaw in degree.
        /// </summary>
        public double Yaw { get; set; }
    }
}
