/*
 * Snapshot for a raster image frame with no state of its own; the constructor forwards all eight
 * values unchanged to MediaFrameSnapshot, with mediaRootGuid becoming MediaRootGuid.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class RasterImageMediaFrameSnapshot : MediaFrameSnapshot
    {
        public RasterImageMediaFrameSnapshot(Guid referencedFrame,
            Size frameSize,
            Vector panning,
             double contrast,
             double brightness,
             double gamma,
             Guid mediaRootGuid,
             double resolution)
           : base(referencedFrame,
                frameSize,
                panning,
                contrast,
                brightness,
                gamma,
                mediaRootGuid,
                resolution)
        {
            
        }
    }
}
