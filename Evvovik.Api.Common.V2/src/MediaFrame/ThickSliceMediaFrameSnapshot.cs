/*
 * Snapshot of a thick-slice frame: the base receives the common view values, with mediaGuid
 * becoming MediaRootGuid, and this class adds the slice orientation flags and a thickness, both
 * settable after construction.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class ThickSliceMediaFrameSnapshot : MediaFrameSnapshot
    {
        public ThickSliceMediaFrameSnapshot(
            Guid referencedFrame,
            Size frameSize,
            Vector panning, 
            double contrast, 
            double brightness, 
            double gamma, 
            Guid mediaGuid,
            double resolution,
            SliceOrientationForThickSliceMediaFrame sliceOrientation,
            double thickness)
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
            Thickness = thickness;
        }

        /// <summary>
        /// A flags value, so Slice0 | Slice2 (0x5) marks two orientations at once.
        /// </summary>
        public SliceOrientationForThickSliceMediaFrame SliceOrientation { get; set; }
        public double Thickness { get; set; }
    }
}
