/*
 * Snapshot type with no extra state; it forwards all eight constructor values to
 * MediaFrameSnapshot, passing mediaGuid on as MediaRootGuid, so only the common view values are
 * kept.
 */
using System;
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaFrame
{
    public class UnknownMediaFrameSnapshot : MediaFrameSnapshot
    {
        public UnknownMediaFrameSnapshot(Guid referencedFrame,
           Size frameSize,
           Vector panning,
           double contrast,
           double brightness,
           double gamma,
           Guid mediaGuid,
           double resolution)
         : base(referencedFrame,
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
}
