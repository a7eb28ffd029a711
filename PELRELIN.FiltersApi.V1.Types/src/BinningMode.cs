/*
 * Two binning choices, full-resolution or 2X2, numbered 0 and 1 by declaration order.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public enum BinningMode
    {
        Unbinned,
        Binned2X2,
    }
}
