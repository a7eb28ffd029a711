/*
 * Describes one media descriptor: its logical name, category, classification, X-ray flag, classic
 * take type, anatomic regions, optional icon key and any localizations. Everything is set once in
 * the constructor and read-only afterwards.
 */
using System.Collections.Generic;

namespace Evvovik.Api.Common.V2.Media
{
    public sealed class MediaDescriptorConfiguration
    {
        public MediaDescriptorConfiguration(
            string logicalName,
            MediaCategory mediaCategory,
            MediaClassification mediaClassification,
            bool isXray,
            string classicTakeType,
            string anatomicRegions,
            string iconResourceKey = null,
            params DescriptorLocalizationConfiguration[] descriptorLocalizations)
        {
            // Only the logical name is required here; the other strings may be null.
            Assertion.NotNull(logicalName, "logicalName");
            
            LogicalName = logicalName;
            MediaCategory = mediaCategory;
            MediaClassification = mediaClassification;
            IsXray = isXray;
            ClassicTakeType = classicTakeType;
            AnatomicRegions = anatomicRegions;
            IconResourceKey = iconResourceKey;
            // A caller can pass an explicit null array to the params parameter; it becomes an
            // empty array, so DescriptorLocalizations is never null and simply enumerates nothing.
            DescriptorLocalizations = descriptorLocalizations ?? new DescriptorLocalizationConfiguration[0];
        }

        public string LogicalName { get; private set; }

        public MediaCategory MediaCategory { get; private set; }

        public MediaClassification MediaClassification { get; private set; }

        public bool IsXray { get; private set; }

        public string ClassicTakeType { get; private set; }

        public string AnatomicRegions { get; private set; }

        public string IconResourceKey { get; private set; }

        public IReadOnlyCollection<DescriptorLocalizationConfiguration> DescriptorLocalizations { get; private set; }
    }
}
