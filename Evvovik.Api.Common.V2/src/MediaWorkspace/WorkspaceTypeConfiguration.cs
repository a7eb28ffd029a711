using System;
using System.Collections.Generic;
using System.Windows;
using Evvovik.Api.Common.V2.Media;
using Evvovik.Api.Common.V2.Shell;
using Evvovik.Api.Common.V2.Toolbar;

namespace Evvovik.Api.Common.V2.MediaWorkspace
{
    /// <summary>
    /// Provides configuration for an <see cref="IWorkspaceController"/>
    /// </summary>
    public sealed class WorkspaceTypeConfiguration
    {
        /// <summary>
        /// Creates a new instance of the <see cref="WorkspaceTypeConfiguration"/> class
        /// </summary>
        public WorkspaceTypeConfiguration(
            string logicalTypeName,
            string title,
            string workspaceIconResourceKey,
            Func<IWorkspaceController, UIElement> workspaceFactory,
            Func<IEnumerable<IMediaContainer>, int> getOpenInOrder,
            ToolboxConfiguration toolboxConfiguration = null)
        {
            // None of these values is checked; a null toolbox configuration means the workspace
            // has no toolbox.
            LogicalTypeName = logicalTypeName;
            Title = title;
            WorkspaceIconResourceKey = workspaceIconResourceKey;
            WorkspaceFactory = workspaceFactory;
            // This receives the candidate media containers and returns an int that ranks this
            // workspace.
            GetOpenInOrder = getOpenInOrder;
            ToolboxConfiguration = toolboxConfiguration;
        }

        /// <summary>
        /// The logical type name used to identify this workspace type
        /// </summary>
        public string LogicalTypeName { get; }

        /// <summary>
        /// The title which is shown to the user in the <see cref="IWorkspaceArea"/>.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The resource key which points to the frame workspace icon.
        /// </summary>
        public string WorkspaceIconResourceKey { get; }

        /// <summary>
        /// Gets a function which is used to create the GUI elements for this workspace.
        /// </summary>
        /// <remarks>If you already have created a view which does not require any initialization, you can simply return it.</remarks>
        public Func<IWorkspaceController, UIElement> WorkspaceFactory { get; }

        /// <summary>
        /// The toolbox configuration
        /// </summary>
        public ToolboxConfiguration ToolboxConfiguration { get; }

        /// <summary>
        /// A function to determine in which order the workspaces should be opened
        /// </summary>
        public Func<IEnumerable<IMediaContainer>, int> GetOpenInOrder { get; }
    }
}
