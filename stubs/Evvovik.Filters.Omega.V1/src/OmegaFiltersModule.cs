// Stand-in for the Omega filter library's module (Evvovik.Filters.Omega.V1.OmegaFiltersModule), which is not in
// the tree and no package serves: only the constructor the Omega plugin's OmegaFilterAdapter calls.
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;

namespace Evvovik.Filters.Omega.V1
{
    public class OmegaFiltersModule
    {
        /// <summary>
        /// The stand-in filters need no module-wide state, so nothing is kept.
        /// </summary>
        public OmegaFiltersModule(ILoggerFactory loggerFactory, ISettingsGateway settingsGateway)
        {
        }
    }
}
