/*
 * Applies the Select filter to a 16-bit grayscale WPF bitmap. ApplyFilter checks the pixel format
 * and converts the host's SelectFilterParam into SelectFilterInfo. It serializes that and restores
 * a fresh SelectFilter from the text. It then copies the pixels into a byte buffer, runs the
 * filter into a second buffer of equal size, and wraps the result as a new Gray16 bitmap with the
 * source DPI. FilterParameter must be set before each call.
 */
using System;
using log4net;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.ImageFilters.Common;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters
{
    public class SelectFilterAdapter : IFilterAdapter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SelectFilterAdapter));
        /// <summary>
        /// ImageFiltersModule registers this adapter's factory under this same key.
        /// </summary>
        public static string FILTER_KEY = SidexisFilterInfo.SelectFilterParam.FILTER_KEY;
        private readonly global::Evvovik.Melretra.Filters.ImageFiltersModule _imageFiltersModule;
        private readonly IFilterUpdater _filterUpdater;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ISettingsGateway _settingsGateway;

        public SelectFilterAdapter()
        {
            _filterUpdater = new FilterUpdater();
            _loggerFactory = new LoggerFactory();
            _settingsGateway = new SettingsGateway();
            _imageFiltersModule = new global::Evvovik.Melretra.Filters.ImageFiltersModule(_loggerFactory, _settingsGateway);
        }

        public string FilterKey => FILTER_KEY;
        /// <summary>
        /// Must hold a SelectFilterParam when ApplyFilter runs; any other type or null makes it
        /// throw.
        /// </summary>
        public SidexisFilterInfo.FilterParamBase FilterParameter { get; set; }

        public BitmapSource ApplyFilter(BitmapSource bitmapSource)
        {
            Log.Info("Applying Filter...");
            if (bitmapSource.Format != PixelFormats.Gray16)
            {
                throw new InvalidCastException("PixelColorFormat must be Gray16");
            }
            // The as cast yields null for a wrong type or a null parameter, and that falls through
            // to the throw at the end of the method.
            var sidexisFilterParams = FilterParameter as SidexisFilterInfo.SelectFilterParam;
            if (sidexisFilterParams != null)
            {
                // A new filter is created per call, so no settings carry over between images.
                var filter = new SelectFilter(_filterUpdater, _loggerFactory);
                // Fields are copied one by one, and a missing LutTransform stays null.
                var param = new SelectFilterInfo()
                {
                    Enhancement = sidexisFilterParams.Enhancement,
                    Binning = sidexisFilterParams.Binning,
                    LutTransform = sidexisFilterParams.LutTransform != null ? new LutTransformInfo()
                    {
                        Gamma = sidexisFilterParams.LutTransform.Gamma,
                        MaximumGray = sidexisFilterParams.LutTransform.MaximumGray,
                        MinimumGray = sidexisFilterParams.LutTransform.MinimumGray,
                        Offset = sidexisFilterParams.LutTransform.Offset,
                        Slope = sidexisFilterParams.LutTransform.Slope,
                        TotalGrays = sidexisFilterParams.LutTransform.TotalGrays
                    } : null
                };
                string serializedFilterParams = FilterInfoSerialization.SerializeSelectFilterInfo(param);
                Log.Debug($"Filter parameters serialized:\n{serializedFilterParams}");
                // Restore must run before Process so the filter uses these parameters.
                filter.Restore(serializedFilterParams);
                
                // Gray16 has 16 bits per pixel, so this is 2.
                int bytesPerPixel = bitmapSource.Format.BitsPerPixel / 8;
                // Rows are packed with no padding, so a 1000 x 800 image needs 1000 * 2 * 800 =
                // 1,600,000 bytes.
                var srcBuffer = new byte[bitmapSource.PixelWidth * bytesPerPixel * bitmapSource.PixelHeight];
                bitmapSource.CopyPixels(srcBuffer, bitmapSource.PixelWidth * bytesPerPixel, 0);
                var targetBuffer = new byte[srcBuffer.Length];

                // The header arguments are the stride in bytes, width, height, format, and 65535,
                // the largest 16-bit gray value.
                var header = new ImageHeader(bitmapSource.PixelWidth * bytesPerPixel, bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelColorFormat.Gray16, 65535);
                filter.Process(header, srcBuffer, targetBuffer);

                return BitmapSource.Create(header.Width,
                    header.Height,
                    bitmapSource.DpiX,
                    bitmapSource.DpiY,
                    PixelFormats.Gray16,
                    null,
                    targetBuffer,
                    bitmapSource.PixelWidth * 2);
            }
            throw new InvalidCastException("Incorrect Filter Parameter Supplied");
        }
    }
}
