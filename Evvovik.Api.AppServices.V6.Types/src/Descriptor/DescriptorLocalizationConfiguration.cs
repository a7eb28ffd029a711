using System.Globalization;

namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    /// <summary>
    /// Immutable per-culture names for a descriptor; values are set once in the constructor and
    /// cannot change afterwards.
    /// </summary>
    public sealed class DescriptorLocalizationConfiguration
    {
        /// <summary>
        /// No argument is checked, so a null culture or name is stored as given.
        /// </summary>
        public DescriptorLocalizationConfiguration(CultureInfo culture, string shortName, string verboseName)
        {
            Culture = culture;
            ShortName = shortName;
            VerboseName = verboseName;
        }

        /// <summary>
        /// For information how to structure cultures
        /// https://en.wikipedia.org/wiki/ISO_3166-2
        /// https://en.wikipedia.org/wiki/ISO_639-1
        /// </summary>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Short Name of Filter
        /// </summary>
        public string ShortName { get; private set; }

        /// <summary>
        /// Verbose, long name of Filter
        /// </summary>
        public string VerboseName { get; private set; }
    }
}
