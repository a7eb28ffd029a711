/*
 * Pairs a filter key with the FilterFactory registered for it, both read-only after construction.
 */
namespace Evvovik.Api.Common.V2.ViewFilter
{
    public class FilterRegistrationInfo
    {
        public FilterRegistrationInfo(string filterKey, FilterFactory filterFactoryWithParams)
        {
            FilterKey = filterKey;
            FilterFactoryWithParams = filterFactoryWithParams;
        }

        public string FilterKey { get; }

        public FilterFactory FilterFactoryWithParams { get; }
    }
}
