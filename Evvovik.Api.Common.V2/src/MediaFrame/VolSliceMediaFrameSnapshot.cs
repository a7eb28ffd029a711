/*
 * Snapshot of a volume slice frame that adds the slice plane and its orientation flags to the
 * common base values, with mediaGuid stored as MediaRootGuid.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class VolSliceMediaFrameSnapshot : MediaFrameSnapshot
    {
        public VolSliceMediaFrameSnapshot(Guid referencedFrame,
            Size frameSize, Vector panning,
            double contrast, double brightness,
            double gamma, Guid mediaGuid,
            double resolution,
            Slice slice,
            SliceOrientationForVolSliceMediaFrame sliceOrientation)
            : base(referencedFrame, frameSize, panning, contrast,
                   brightness, gamma, mediaGuid, resolution)
        {
            Slice = slice;
            SliceOrientation = sliceOrientation;
        }

        /// <summary>
        /// A mutable Slice held by reference; changes made to it elsewhere show here as well.
        /// </summary>
        public Slice Slice { get; set; }
        public SliceOrientationForVolSliceMediaFrame SliceOrientation { get; set; }
    }
}
