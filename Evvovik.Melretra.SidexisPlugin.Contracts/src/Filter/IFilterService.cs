/*
 * Applies image filters asynchronously. Three named filters each take their own parameter type
 * from SidexisFilterInfo, and UnmapFilter takes a LutInfo. Each call returns a task that yields
 * the resulting bitmap.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Filter
{
    public interface IFilterService
    {
        
        Task<BitmapSource> SelectFilter(BitmapSource source, SidexisFilterInfo.SelectFilterParam selectFilterParam);
        Task<BitmapSource> Supreme33Filter(BitmapSource source, SidexisFilterInfo.SupremeFilterParam supremeFilterParam);
        Task<BitmapSource> OmegaFilter(BitmapSource source, SidexisFilterInfo.OmegaFilterParam omegaFilterParam);
        Task<BitmapSource> UnmapFilter(BitmapSource source, LutInfo lutInfo);

    }
}
