/*
 * Select filter settings: only an optional enhancement mode, null when not set.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class SelectFilterImageParam
    {
        public EnhancementMode? EnhancementMode { get; set; }
    }
}
