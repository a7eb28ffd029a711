using System;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Applies a filter through the adapter registered under its parameter's filter key. The filters run on the
  /// caller's thread, since a bitmap that is not frozen belongs to the thread that made it. Unmap has no adapter: it
  /// undoes the image's LUT transform here. Null means no adapter is registered for the key.
  /// </summary>
  public class FilterService : IFilterService
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(FilterService));
    private readonly IFilterRegistrar _filterRegistrar;

    public FilterService(IFilterRegistrar filterRegistrar)
    {
      _filterRegistrar = filterRegistrar;
    }

    public Task<BitmapSource> SelectFilter(BitmapSource source, SidexisFilterInfo.SelectFilterParam selectFilterParam)
    {
      return ApplyFilter(SidexisFilterInfo.SelectFilterParam.FILTER_KEY, source, selectFilterParam);
    }

    public Task<BitmapSource> Supreme33Filter(BitmapSource source, SidexisFilterInfo.SupremeFilterParam supremeFilterParam)
    {
      return ApplyFilter(SidexisFilterInfo.SupremeFilterParam.FILTER_KEY, source, supremeFilterParam);
    }

    public Task<BitmapSource> OmegaFilter(BitmapSource source, SidexisFilterInfo.OmegaFilterParam omegaFilterParam)
    {
      return ApplyFilter(SidexisFilterInfo.OmegaFilterParam.FILTER_KEY, source, omegaFilterParam);
    }

    /// <summary>
    /// Maps each Gray16 pixel back through the inverse of the LUT curve ((p - offset) / slope) ^ (1 / gamma), scaled
    /// onto MinimumGray..MaximumGray and kept within 0..TotalGrays - 1. Without LUT information the pixels stay as
    /// they are.
    /// </summary>
    public Task<BitmapSource> UnmapFilter(BitmapSource source, LutInfo lutInfo)
    {
      if (source.Format != PixelFormats.Gray16)
      {
        throw new InvalidCastException("PixelColorFormat must be Gray16");
      }

      var stride = source.PixelWidth * 2;
      var pixels = new ushort[source.PixelWidth * source.PixelHeight];
      source.CopyPixels(pixels, stride, 0);
      for (var i = 0; i < pixels.Length && lutInfo != null; i++)
      {
        var normalized = (pixels[i] - lutInfo.Offset) / lutInfo.Slope;
        var corrected = normalized < 0 ? 0 : Math.Pow(normalized, 1 / lutInfo.Gamma);
        var value = Math.Max((lutInfo.MaximumGray - lutInfo.MinimumGray) * corrected + lutInfo.MinimumGray, 0);
        pixels[i] = (ushort)Math.Min(value, lutInfo.TotalGrays - 1);
      }

      return Task.FromResult(BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY,
        PixelFormats.Gray16, null, pixels, stride));
    }

    private Task<BitmapSource> ApplyFilter(string filterKey, BitmapSource source, SidexisFilterInfo.FilterParamBase filterParameter)
    {
      var filter = _filterRegistrar.CreateFilter(filterKey);
      if (filter == null)
      {
        Log.Error($"No filter is registered for key {filterKey}");
        return Task.FromResult<BitmapSource>(null);
      }

      filter.FilterParameter = filterParameter;
      return Task.FromResult(filter.ApplyFilter(source));
    }
  }
}
