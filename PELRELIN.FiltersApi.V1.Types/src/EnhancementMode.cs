/*
 * Enhancement modes: one smoothing option and three edge options, numbered 0 to 3.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public enum EnhancementMode
    {
        Smooth,
        EdgeLow,
        EdgeHigh,
        EdgePro
    }
}
