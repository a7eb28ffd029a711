/*
 * Supreme filter settings, the same shape as the Omega ones: an optional task and a sharpness.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class SupremeFilterImageParam
    {
        public TaskName? Task { get; set; }

        public float Sharpness { get; set; }
    }
}
