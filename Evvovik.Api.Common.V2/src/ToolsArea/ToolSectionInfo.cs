using System;

namespace Evvovik.Api.Common.V2.ToolsArea
{
    /// <summary>
    /// Provides information about a section in the Tools Panel
    /// </summary>
    /// <remarks>
    /// A section in tools can exist independently from its content, hence the Id is unique.
    /// If you register the same tool with the same section ID over and over, the section will not be created more than once
    /// </remarks>
    public class ToolSectionInfo
    {
        /// <summary>
        /// Initializes a new instance of the ToolSectionInfo class
        /// </summary>
        /// <param name="key">A random guid, this is used internally by Sidexis to associate tools to sections</param>
        /// <param name="displayName">The name which is displayed in Sidexis</param>
        /// <param name="orderHint">The section order hint. This is used to determine the order in which even empty sections are created. 
        /// If you dont specify an order hint, SIDEXIS will put the empty section as it thinks fit</param>
        public ToolSectionInfo(Guid key, string displayName, int? orderHint = null)
        {
            // Sections are identified by this key, so registering the same key again refers to the
            // same section.
            Key = key;
            DisplayName = displayName;
            // Null leaves the position of an empty section up to the host.
            OrderHint = orderHint;
        }

        /// <summary>
        /// The unique section key.
        /// </summary>
        public Guid Key { get; }

        /// <summary>
        /// The text which is shown in the UI.
        /// </summary>
        public string DisplayName { get; }
        
        /// <summary>
        /// The sections order hint. This is used to determine the order in which tools should be shown.
        /// If you specify multiple tools for the same section, you can use this determine their order.
        /// The order hint is ignored if there is no content in the tool section
        /// </summary>
        public int? OrderHint { get; }
    }
}
