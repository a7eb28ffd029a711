/*
 * Holds one export entry's texts, icon resource key and its two delegates, fixed at construction
 * and exposed read-only; Execute runs the export and CanExecute tells whether it may run now.
 */
using System;

namespace Evvovik.Api.Common.V2.Export
{
    public class ExportConfiguration
    {
        public ExportConfiguration(
            string heading,
            string description,
            string toolTip,
            string exportIconResourceKey,
            Action execute,
            Func<bool> canExecute)
        {
            Heading = heading;
            Description = description;
            ToolTip = toolTip;
            ExportIconResourceKey = exportIconResourceKey;
            Execute = execute;
            CanExecute = canExecute;
        }

        /// <summary>
        /// Built on each read from Heading, so a Heading of "CSV" yields "Evvovik.Api.Common.V2
        /// Export Plugin - CSV".
        /// </summary>
        public string Name => "Evvovik.Api.Common.V2 Export Plugin - " + Heading;

        public string Heading { get; }

        public string Description { get; }

        public string ToolTip { get; }

        public string ExportIconResourceKey { get; }

        public Action Execute { get; }

        public Func<bool> CanExecute { get; }
    }
}
