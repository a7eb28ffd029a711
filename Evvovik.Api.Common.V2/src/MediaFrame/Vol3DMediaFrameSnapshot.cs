/*
 * Snapshot of a 3D volume frame: the common view values go to the base, with mediaGuid as
 * MediaRootGuid, and this class adds a Rotation and a mesh opacity.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class Vol3DMediaFrameSnapshot : MediaFrameSnapshot
    {
        public Vol3DMediaFrameSnapshot(Guid referencedFrame,
           Size frameSize,
           Vector panning,
           double contrast,
           double brightness,
           double gamma,
           Guid mediaGuid,
           double resolution,
           double meshOpacity,
           Rotation rotation)
         : base(referencedFrame,
                frameSize,
                panning,
                contrast,
                brightness,
                gamma,
                mediaGuid,
                resolution)
        {
            Rotation = rotation;
            MeshOpacity = meshOpacity;
        }

        /// <summary>
        /// Held by reference and settable, so changes to a shared Rotation object show here too.
        /// </summary>
        public Rotation Rotation { get; set; }
        public double MeshOpacity { get; set; }
    }
}
