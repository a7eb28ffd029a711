/*
 * Pairs a workspace id with the frames it contains; the frame collection is fixed at construction,
 * while WorkspaceGuid stays settable.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.Common.V2.MediaWorkspace
{
    public class MediaWorkspaceSnapshot
    {
        public MediaWorkspaceSnapshot(Guid workspaceGuid, IReadOnlyCollection<FrameInWorkspace> framesInWorkspace)
        {
            WorkspaceGuid = workspaceGuid;
            FramesInWorkspace = framesInWorkspace;
        }

        public Guid WorkspaceGuid { get; set; }

        public IReadOnlyCollection<FrameInWorkspace> FramesInWorkspace { get; }
    }
}
