/*
 * Defines a panorama frame snapshot that adds nothing to the base state, passing its mediaGuid on
 * as MediaRootGuid, and a separate immutable PanoramaRegion value.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class PanoramaMediaFrameSnapshot : MediaFrameSnapshot
    {
        public PanoramaMediaFrameSnapshot(
            Guid referencedFrame,
            Size frameSize,
            Vector panning, 
            double contrast, 
            double brightness, 
            double gamma, 
            Guid mediaGuid,
            double resolution)
            :base(
            referencedFrame,
            frameSize,
            panning, 
            contrast, 
            brightness,
            gamma,
            mediaGuid,
            resolution)
            {
            }
    }

    /// <summary>
    /// Immutable once built: an up vector plus a thickness and a height, stored without checks on
    /// sign or vector length.
    /// </summary>
    public class PanoramaRegion
    {
        public PanoramaRegion(Vector3D up, double thickness, double height)
        {
            Up = up;
            Thickness = thickness;
            Height = height;
        }

        public Vector3D Up { get; }
        public double Thickness { get; }
        public double Height { get; }
    }
}
