/*
 * Groups a session title, its examination workspace snapshots and the patient summary. Title and
 * workspaces are fixed at construction, while Patient keeps a public setter and can be replaced
 * later.
 */
using System;
using System.Collections.Generic;
using Evvovik.Api.Common.V2.DomainModel;
using Evvovik.Api.Common.V2.MediaWorkspace;

namespace Evvovik.Api.Common.V2.MediaSession
{
    public class MediaSessionSnapshot
    {
        public MediaSessionSnapshot(String title, IReadOnlyCollection<MediaWorkspaceSnapshot> examinationWorkspaces, IPatientSummary patient)
        {
            Title = title;
            ExaminationWorkspaces = examinationWorkspaces;
            Patient = patient;
        }

        public String Title { get; }

        public IReadOnlyCollection<MediaWorkspaceSnapshot> ExaminationWorkspaces { get; }

        public IPatientSummary Patient { get; set; }
    }
}
