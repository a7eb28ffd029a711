/*
 * Carries a list of anatomic region names for an update request.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    public class AnatomicRegionsUpdateInfo
    {
        public string[] AnatomicRegions { get; set; }
    }
}
