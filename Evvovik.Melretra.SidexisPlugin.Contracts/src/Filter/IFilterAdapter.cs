using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Filter
{
    /// <summary>
    /// Provides the filter key and it's filter parameter.
    /// To explicitly cast the FilterParameter to the filter parameter for the respecting FilterKey. 
    /// And then apply the filter to the input image that is passed.
    /// </summary>
    public interface IFilterAdapter
    {
        /// <summary>
        /// Key under which IFilterRegistrar registered the filter.
        /// </summary>
        string FilterKey { get; }
        /// <summary>
        /// Implementations cast this to the parameter type that belongs to their key; assigning the
        /// wrong subtype fails at that cast.
        /// </summary>
        SidexisFilterInfo.FilterParamBase FilterParameter { get; set; }

        BitmapSource ApplyFilter(BitmapSource bitmapSource);

    }
}
