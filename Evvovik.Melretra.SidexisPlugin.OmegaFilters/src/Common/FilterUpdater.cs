/*
 * Implements IFilterUpdater; calls to InvalidateFilter are accepted and ignored.
 */
using Evvovik.Api.Common.V2.ViewFilter;

namespace Evvovik.Melretra.SidexisPlugin.OmegaFilters.Common
{
    public class FilterUpdater : IFilterUpdater
    {
        public void InvalidateFilter()
        {
        }
    }
}
