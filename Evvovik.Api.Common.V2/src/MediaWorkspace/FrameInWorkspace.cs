/*
 * Places one frame snapshot at a point in a workspace; both are fixed after construction.
 */
using System.Windows;

namespace Evvovik.Api.Common.V2.MediaWorkspace
{
    public class FrameInWorkspace
    {
        public FrameInWorkspace(MediaFrame.MediaFrameSnapshot frame, Point position)
    {
        Frame = frame;
        Position = position;
    }

    public MediaFrame.MediaFrameSnapshot Frame { get; }

    public Point Position { get; }
    }
}
