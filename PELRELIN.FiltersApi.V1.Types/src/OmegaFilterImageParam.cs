/*
 * Omega filter settings: an optional task, and a sharpness that defaults to 0.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class OmegaFilterImageParam
    {
        public TaskName? Task { get; set; }
        public float Sharpness { get; set; }
    }
}
