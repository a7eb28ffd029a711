// Stand-in for the image filter library's module (Evvovik.Melretra.Filters.ImageFiltersModule), which is not in
// the tree and no package serves: only the constructor the image filter plugin's Select and Supreme33 adapters call.
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;

namespace Evvovik.Melretra.Filters
{
    public class ImageFiltersModule
    {
        /// <summary>
        /// The stand-in filters need no module-wide state, so nothing is kept.
        /// </summary>
        public ImageFiltersModule(ILoggerFactory loggerFactory, ISettingsGateway settingsGateway)
        {
        }
    }
}
