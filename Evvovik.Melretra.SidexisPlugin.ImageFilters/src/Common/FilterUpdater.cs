/*
 * Supplies the IFilterUpdater that each filter adapter constructs and passes into the Select and
 * Supreme33 filters it creates.
 */
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Melretra.SidexisPlugin.ImageFilters.Common;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters.Common
{
    public class FilterUpdater : IFilterUpdater
    {
        public void InvalidateFilter()
        {
            
        }
    }
}
