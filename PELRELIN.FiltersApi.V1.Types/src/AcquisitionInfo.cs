/*
 * Records the acquisition's binning mode; a null Binning means none was given.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class AcquisitionInfo
    {
        public BinningMode? Binning { get; set; }
    }
}
