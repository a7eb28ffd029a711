/*
 * Runs the Omega filter on a 16-bit grayscale WPF bitmap and returns a new bitmap of the same size
 * and DPI. ApplyFilter first checks that the pixel format is Gray16 and that FilterParameter holds
 * an OmegaFilterParam, so FilterParameter must be set before the call. It copies those parameters
 * into an OmegaFilterInfo and configures a fresh OmegaFilter by serializing that info and
 * restoring the filter from the string. The pixels are then copied into a byte buffer, processed
 * into a second buffer of equal length, and wrapped as the result. The constructor creates the
 * updater, logger factory and settings gateway once, and every call shares them.
 */
using log4net;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Filters.Omega.V1;
using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common = Evvovik.Melretra.SidexisPlugin.ImageFilters.Common;

namespace Evvovik.Melretra.SidexisPlugin.OmegaFilters
{
    //NOTE: Does not need ExportFilterAttribute on OmegaFilterAdapter as it is registered via OmegaFiltersModule and FilterRegistrar
    public class OmegaFilterAdapter : IFilterAdapter
    {
        /// <summary>
        /// FilterKey returns this same static value, and the module registers its adapter factory
        /// under this key.
        /// </summary>
        public static string FILTER_KEY = SidexisFilterInfo.OmegaFilterParam.FILTER_KEY;
        public string FilterKey { get { return FILTER_KEY; } }
        public SidexisFilterInfo.FilterParamBase FilterParameter { get; set; }

        private static readonly ILog Log
                    = LogManager.GetLogger(typeof(OmegaFilterAdapter));

        private readonly global::Evvovik.Filters.Omega.V1.OmegaFiltersModule _omegaFiltersModule;
        private readonly IFilterUpdater _filterUpdater;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ISettingsGateway _settingsGateway;

        public OmegaFilterAdapter()
        {
            _filterUpdater = new Common.FilterUpdater();
            _loggerFactory = new Common.LoggerFactory();
            _settingsGateway = new Common.SettingsGateway();
            _omegaFiltersModule = new global::Evvovik.Filters.Omega.V1.OmegaFiltersModule(_loggerFactory, _settingsGateway);
        }

        public BitmapSource ApplyFilter(BitmapSource bitmapSource)
        {
            Log.Info("Applying Filter...");

            // The format is checked before the parameters, so a non-Gray16 image fails even when
            // the parameters are valid.
            if (bitmapSource.Format != PixelFormats.Gray16)
            { throw new InvalidCastException("PixelColorFormat must be Gray16"); }

            // The 'as' cast gives null both when no parameter is set and when one of another type
            // is set, and either case ends in the 'Incorrect Filter Parameter' exception.
            SidexisFilterInfo.OmegaFilterParam omegaFilterParams = FilterParameter as SidexisFilterInfo.OmegaFilterParam;
            if (omegaFilterParams != null)
            {
                // A new filter is built on every call, so no filter state carries over from one
                // image to the next.
                var omegaFilter = new OmegaFilter(_filterUpdater, _loggerFactory, _settingsGateway);

                var omegaFilterInfo = new OmegaFilterInfo()
                {
                    Sharpness = omegaFilterParams.Sharpness,
                    OmegaParam = omegaFilterParams.OmegaParam,
                    LutTransform = omegaFilterParams.LutTransform == null ? null :
                    new LutTransformInfo()
                    {
                        Gamma = omegaFilterParams.LutTransform.Gamma,
                        MaximumGray = omegaFilterParams.LutTransform.MaximumGray,
                        MinimumGray = omegaFilterParams.LutTransform.MinimumGray,
                        Offset = omegaFilterParams.LutTransform.Offset,
                        Slope = omegaFilterParams.LutTransform.Slope,
                        TotalGrays = omegaFilterParams.LutTransform.TotalGrays
                    }
                };
                //Serialize OmegaFilterInfo
                string serializedFilterInfo = FilterInfoSerialization.SerializeOmegaFilterInfo(omegaFilterInfo);
                Log.Debug($"Filter parameters serialized:\n{serializedFilterInfo}");
                // The filter is configured only through Restore, which reads back the string that
                // was just serialized.
                omegaFilter.Restore(serializedFilterInfo);

                // Gray16 has 16 bits per pixel, so this is 2. For a 512×400 image the stride is
                // 1024 bytes and the buffer is 409,600 bytes.
                int pixelBytes = bitmapSource.Format.BitsPerPixel / 8;
                byte[] inData = new byte[bitmapSource.PixelWidth * pixelBytes * bitmapSource.PixelHeight];
                // Rows are copied tightly packed with no padding. This matches the stride passed
                // to BitmapSource.Create below, so the output rows line up.
                bitmapSource.CopyPixels(inData, bitmapSource.PixelWidth * pixelBytes, 0);
                byte[] outData = new byte[inData.Length];
                // The first argument, PixelWidth*2, is the same value used as the output stride.
                // 0xFFFF is the largest 16-bit gray value, which pairs with MONO16.
                ImageHeader imageHeader = new ImageHeader(bitmapSource.PixelWidth * 2, bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelColorFormat.MONO16, 0xFFFF);
                omegaFilter.Process(imageHeader, inData, outData);
                // The width and height come from the header, which matches the source. Gray16
                // needs no palette, so null is passed.
                var result = BitmapSource.Create(imageHeader.Width,
                                                imageHeader.Height,
                                                bitmapSource.DpiX,
                                                bitmapSource.DpiY,
                                                PixelFormats.Gray16,
                                                null,
                                                outData,
                                                bitmapSource.PixelWidth * 2);
                // The source bitmap is only read, and the filtered pixels are returned in this new
                // bitmap.
                return result;
            }
            else
            { throw new InvalidCastException("Incorrect Filter Parameter Supplied"); }
        }
    }
}
