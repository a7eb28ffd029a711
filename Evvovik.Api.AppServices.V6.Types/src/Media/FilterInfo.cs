/*
 * Pairs a filter key with one string parameter for that filter.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    public class FilterInfo
    {
        public string FilterKey { get; set; }
        public string FilterParameter { get; set; }
    }
}
