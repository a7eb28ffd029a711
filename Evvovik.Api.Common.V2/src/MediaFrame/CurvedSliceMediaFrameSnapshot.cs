/*
 * Captures a curved-slice frame's view state: the eight common values go to MediaFrameSnapshot,
 * and this subclass adds the slice orientation flags and the spline offsets. The constructor's
 * mediaGuid argument is stored as the base MediaRootGuid.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using Evvovik.Api.Common.V2.MediaFrame.Splines;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class CurvedSliceMediaFrameSnapshot : MediaFrameSnapshot
    {
        public CurvedSliceMediaFrameSnapshot(
            Guid referencedFrame,
            Size frameSize,
            Vector panning, 
            double contrast, 
            double brightness, 
            double gamma, 
            Guid mediaGuid,
            double resolution,
            SliceOrientationForCurvedSliceMediaFrame sliceOrientation,
            SplinePosition splinePosition)
            : base(
            referencedFrame,
            frameSize,
            panning, 
            contrast, 
            brightness,
            gamma,
            mediaGuid,
            resolution)
        {
            SliceOrientation = sliceOrientation;
            SplinePosition = splinePosition;
        }

        /// <summary>
        /// A flags value, so orientations combine; Slice0 | Slice2 gives 0x5.
        /// </summary>
        public SliceOrientationForCurvedSliceMediaFrame SliceOrientation { get; set; }
        public SplinePosition SplinePosition { get; set; }
    }
}
