/*
 * Pairs a culture with a short and a verbose display name, checked once in the constructor and
 * read-only afterwards.
 */
using System.Globalization;

namespace Evvovik.Api.Common.V2.Media
{
    public sealed class DescriptorLocalizationConfiguration
    {
        public DescriptorLocalizationConfiguration(CultureInfo culture, string shortName, string verboseName)
        {
            Assertion.NotNull(culture, "culture");
            // Both names must contain a non-whitespace character, so " " is rejected just like
            // null or "".
            Assertion.NotNullOrWhiteSpace(shortName, "shortName");
            Assertion.NotNullOrWhiteSpace(verboseName, "verboseName");

            Culture = culture;
            ShortName = shortName;
            VerboseName = verboseName;
        }

        public CultureInfo Culture { get; private set; }

        public string ShortName { get; private set; }

        public string VerboseName { get; private set; }
    }
}
