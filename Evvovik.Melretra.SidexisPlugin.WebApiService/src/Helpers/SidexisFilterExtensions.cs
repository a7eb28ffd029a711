/*
 * Converts filter settings between the SidexisFilterInfo wrapper, whose FilterParameter holds a
 * Select, Supreme or Omega parameter class named by FilterKey, and the filter libraries' own info
 * types. The Create methods build a wrapper from an ImageInfo and sensor settings. The
 * To...FilterParameter methods turn a wrapper into the serialized string for one filter. The
 * To...FilterParam methods map a library info object back into the wrapper's parameter class. In
 * both directions the six LUT fields (Gamma, MaximumGray, MinimumGray, TotalGrays, Slope, Offset)
 * are copied one by one, because the wrapper's LutInfo and the libraries' LutTransformInfo are
 * different types.
 */
using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.Filters;
using LutTransformInfo = Evvovik.Melretra.Filters.LutTransformInfo;
using FilterInfoSerialization = Evvovik.Melretra.Filters.FilterInfoSerialization;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using System;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public static class SidexisFilterExtensions
    {
        /// <summary>
        /// Serializes the Supreme filter parameters.
        /// </summary>
        /// <param name="sidexisFilterInfo">The sidexis filter info.</param>
        /// <returns>System.String.</returns>
        public static string ToSupreme33FilterParameter(this SidexisFilterInfo sidexisFilterInfo)
        {
            // The as-cast yields null when FilterParameter is null or holds another parameter
            // class, such as a SelectFilterParam. In that case the branch below is skipped and the
            // defaults of a fresh Supreme33FilterInfo are serialized; nothing is thrown.
            var supremeInfo = sidexisFilterInfo.FilterParameter as SidexisFilterInfo.SupremeFilterParam;
            var filterInfo = new Supreme33FilterInfo();

            if (supremeInfo != null)
            {
                // The LUT fields are read without a check, so when supremeInfo is present its
                // LutTransform is required to be non-null.
                filterInfo.LutTransform = new LutTransformInfo()
                {
                    Gamma = supremeInfo.LutTransform.Gamma,
                    MaximumGray = supremeInfo.LutTransform.MaximumGray,
                    MinimumGray = supremeInfo.LutTransform.MinimumGray,
                    TotalGrays = supremeInfo.LutTransform.TotalGrays,
                    Slope = supremeInfo.LutTransform.Slope,
                    Offset = supremeInfo.LutTransform.Offset
                };
                filterInfo.Binning = supremeInfo.Binning;
                filterInfo.Sharpness = supremeInfo.Sharpness;
                filterInfo.Task = supremeInfo.Task;
            }

            return FilterInfoSerialization.SerializeSupreme33FilterInfo(filterInfo);
        }

        /// <summary>
        /// Serializes the Select filter parameters.
        /// </summary>
        /// <param name="sidexisFilterInfo">The sidexis filter info.</param>
        /// <returns>System.String.</returns>
        public static string ToSelectFilterParameter(this SidexisFilterInfo sidexisFilterInfo)
        {
            // As in the Supreme variant, a missing or mismatched parameter leaves selectInfo null,
            // and the defaults of a new SelectFilterInfo are serialized.
            var selectInfo = sidexisFilterInfo.FilterParameter as SidexisFilterInfo.SelectFilterParam;
            var filterInfo = new SelectFilterInfo();

            if (selectInfo != null)
            {
                filterInfo.LutTransform = new LutTransformInfo()
                {
                    Gamma = selectInfo.LutTransform.Gamma,
                    MaximumGray = selectInfo.LutTransform.MaximumGray,
                    MinimumGray = selectInfo.LutTransform.MinimumGray,
                    TotalGrays = selectInfo.LutTransform.TotalGrays,
                    Slope = selectInfo.LutTransform.Slope,
                    Offset = selectInfo.LutTransform.Offset
                };
                // Besides the LUT, Select carries only Enhancement and Binning; it has no
                // Sharpness or Task.
                filterInfo.Enhancement = selectInfo.Enhancement;
                filterInfo.Binning = selectInfo.Binning;
            }

            return FilterInfoSerialization.SerializeSelectFilterInfo(filterInfo);
        }

        /// <summary>
        /// Serializes the Omega filter parameters.
        /// </summary>
        /// <param name="sidexisFilterInfo">The sidexis filter info.</param>
        /// <returns>System.String.</returns>
        public static string ToOmegaFilterParameter(this SidexisFilterInfo sidexisFilterInfo)
        {
            // A missing or non-Omega parameter again falls through to a serialized default
            // OmegaFilterInfo.
            var omegaInfo = sidexisFilterInfo.FilterParameter as SidexisFilterInfo.OmegaFilterParam;
            var filterInfo = new OmegaFilterInfo();

            if (omegaInfo != null)
            {
                // The short names LutTransformInfo and FilterInfoSerialization are aliased to the
                // Melretra.Filters types at the top of the file. For that reason the Omega.V1
                // types are written out in full here and in the serializer call below.
                filterInfo.LutTransform = new Evvovik.Filters.Omega.V1.Types.LutTransformInfo()
                {
                    Gamma = omegaInfo.LutTransform.Gamma,
                    MaximumGray = omegaInfo.LutTransform.MaximumGray,
                    MinimumGray = omegaInfo.LutTransform.MinimumGray,
                    TotalGrays = omegaInfo.LutTransform.TotalGrays,
                    Slope = omegaInfo.LutTransform.Slope,
                    Offset = omegaInfo.LutTransform.Offset
                };
                filterInfo.Sharpness = omegaInfo.Sharpness;
                filterInfo.OmegaParam = omegaInfo.OmegaParam;
            }

            return Evvovik.Filters.Omega.V1.Types.FilterInfoSerialization.SerializeOmegaFilterInfo(filterInfo);
        }

        /// <summary>
        /// Converts the <see cref="SelectFilterInfo" /> to a <see cref="SidexisFilterInfo.SelectFilterParam"/> class.
        /// </summary>
        /// <param name="filterInfo">The filter information.</param>
        /// <returns>SidexisFilterInfo.SelectFilterParam.</returns>
        public static SidexisFilterInfo.SelectFilterParam ToSelectFilterParam(this SelectFilterInfo filterInfo)
        {
            // Neither filterInfo nor its LutTransform is checked before its fields are read, so
            // both are required to be non-null.
            return new SidexisFilterInfo.SelectFilterParam
            {
                Enhancement = filterInfo.Enhancement,
                Binning = filterInfo.Binning,
                LutTransform = new LutInfo()
                {
                    Gamma = filterInfo.LutTransform.Gamma,
                    Slope = filterInfo.LutTransform.Slope,
                    Offset = filterInfo.LutTransform.Offset,
                    TotalGrays = filterInfo.LutTransform.TotalGrays,
                    MinimumGray = filterInfo.LutTransform.MinimumGray,
                    MaximumGray = filterInfo.LutTransform.MaximumGray,
                }
            };
        }

        /// <summary>
        /// Converts the <see cref="Supreme33FilterInfo" /> to a <see cref="SidexisFilterInfo.SupremeFilterParam"/> class.
        /// </summary>
        /// <param name="filterInfo">The filter information.</param>
        /// <returns>SidexisFilterInfo.SupremeFilterParam.</returns>
        public static SidexisFilterInfo.SupremeFilterParam ToSupremeFilterParam(this Supreme33FilterInfo filterInfo)
        {
            // Sharpness is copied as the library info stores it, with no rescaling, unlike
            // CreateSupreme33FilterInfo, which divides its settings value by 100.
            return new SidexisFilterInfo.SupremeFilterParam
            {
                Sharpness = filterInfo.Sharpness,
                Task = filterInfo.Task,
                Binning = filterInfo.Binning,
                LutTransform = new LutInfo()
                {
                    Gamma = filterInfo.LutTransform.Gamma,
                    Slope = filterInfo.LutTransform.Slope,
                    Offset = filterInfo.LutTransform.Offset,
                    TotalGrays = filterInfo.LutTransform.TotalGrays,
                    MinimumGray = filterInfo.LutTransform.MinimumGray,
                    MaximumGray = filterInfo.LutTransform.MaximumGray
                }
            };
        }

        /// <summary>
        /// Converts the <see cref="OmegaFilterInfo"/> to a <see cref="SidexisFilterInfo.OmegaFilterParam"/> class.
        /// </summary>
        /// <param name="filterInfo">The filter information.</param>
        /// <returns>SidexisFilterInfo.OmegaFilterParam.</returns>
        public static SidexisFilterInfo.OmegaFilterParam ToOmegaFilterParam(this OmegaFilterInfo filterInfo)
        {
            // Omega has OmegaParam and Sharpness but no Binning, the same fields that
            // ToOmegaFilterParameter writes back.
            return new SidexisFilterInfo.OmegaFilterParam
            {
                OmegaParam = filterInfo.OmegaParam,
                Sharpness = filterInfo.Sharpness,
                LutTransform = new LutInfo
                {
                    Gamma = filterInfo.LutTransform.Gamma,
                    Slope = filterInfo.LutTransform.Slope,
                    Offset = filterInfo.LutTransform.Offset,
                    TotalGrays = filterInfo.LutTransform.TotalGrays,
                    MinimumGray = filterInfo.LutTransform.MinimumGray,
                    MaximumGray = filterInfo.LutTransform.MaximumGray
                }
            };
        }

        /// <summary>
        /// Creates the <see cref="SidexisFilterInfo"/> with the <see cref="SidexisFilterInfo.SelectFilterParam"/> <see cref="SidexisFilterInfo.FilterParameter"/> -> <see cref="SidexisFilterInfo.FilterKey"/> settings.
        /// </summary>
        /// <param name="imageInfo">The image information.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>SidexisFilterInfo.</returns>
        public static SidexisFilterInfo CreateSelectFilterInfo(this ImageInfo imageInfo, SensorSettings.SelectSettings settings)
        {
            // A null settings argument falls back to SelectSettings.Default, so the parameters are
            // still complete without sensor settings.
            if (settings == null)
            {
                settings = SensorSettings.SelectSettings.Default;
            }

            // The FilterKey set here and the parameter class stored below must agree, because the
            // To...FilterParameter methods find their data only through a matching as-cast.
            var sfi = new SidexisFilterInfo
            {
                FilterKey = SidexisFilterInfo.SelectFilterParam.FILTER_KEY,
            };

            // Binning comes from the acquisition when present and is otherwise Unbinned. It is
            // cast by numeric value into the Select library's BinningMode, and Enhancement is cast
            // the same way from the settings enum, so the numeric values of each enum pair must
            // line up.
            var selectInfo = new SidexisFilterInfo.SelectFilterParam
            {
                Binning = (SelectFilterInfo.BinningMode)(imageInfo.AcquisitionInfo?.Binning ?? BinningMode.Unbinned),
                Enhancement = (SelectFilterInfo.EnhancementMode)settings.Enhancement
            };
            // The image's LutInfo is assigned directly, with no field-by-field copy.
            selectInfo.LutTransform = imageInfo.LutInfo;

            sfi.FilterParameter = selectInfo;
            return sfi;
        }

        /// <summary>
        /// Creates the <see cref="SidexisFilterInfo"/> with the <see cref="SidexisFilterInfo.SupremeFilterParam"/> <see cref="SidexisFilterInfo.FilterParameter"/> -> <see cref="SidexisFilterInfo.FilterKey"/> settings.
        /// </summary>
        /// <param name="imageInfo">The image information.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>SidexisFilterInfo.</returns>
        public static SidexisFilterInfo CreateSupreme33FilterInfo(this ImageInfo imageInfo, SensorSettings.SupremeSettings settings)
        {
            if (settings == null)
            {
                settings = SensorSettings.SupremeSettings.Default;
            }

            // The Supreme key is paired with a SupremeFilterParam below, following the same
            // key-and-class rule as the Select variant.
            var sfi = new SidexisFilterInfo
            {
                FilterKey = SidexisFilterInfo.SupremeFilterParam.FILTER_KEY,
            };

            // Example: a settings Sharpness of 75 is stored as 0.75. With no AcquisitionInfo,
            // binning falls back to enum value 0, and Task is cast by numeric value into the
            // library's TaskName.
            var supremeInfo = new SidexisFilterInfo.SupremeFilterParam
            {
                Binning = (Supreme33FilterInfo.BinningMode)(imageInfo.AcquisitionInfo?.Binning ?? 0),
                Sharpness = settings.Sharpness / 100.0,
                Task = (Supreme33FilterInfo.TaskName)settings.Task
            };
            supremeInfo.LutTransform = imageInfo.LutInfo;

            sfi.FilterParameter = supremeInfo;
            return sfi;
        }

        /// <summary>
        /// Creates the <see cref="SidexisFilterInfo"/> with the <see cref="SidexisFilterInfo.OmegaFilterParam"/> <see cref="SidexisFilterInfo.FilterParameter"/> -> <see cref="SidexisFilterInfo.FilterKey"/> settings.
        /// </summary>
        /// <param name="imageInfo">The image information.</param>
        /// <param name="settings">The settings.</param>
        /// <returns>SidexisFilterInfo.</returns>
        public static SidexisFilterInfo CreateOmegaFilterInfo(this ImageInfo imageInfo, OmegaFilterInfo settings)
        {
            // Omega settings arrive as the library's own OmegaFilterInfo, with
            // OmegaFilterInfo.Default used when null. Only OmegaParam and Sharpness are taken from
            // it, and the image's LutInfo is used in place of its LutTransform.
            if (settings == null)
            {
                settings = OmegaFilterInfo.Default;
            }

            // Unlike the Select and Supreme variants, no binning is read from the acquisition, and
            // key and parameter are set in one initializer.
            var sfi = new SidexisFilterInfo
            {
                FilterKey = SidexisFilterInfo.OmegaFilterParam.FILTER_KEY,

                FilterParameter = new SidexisFilterInfo.OmegaFilterParam
                {
                    OmegaParam = settings.OmegaParam,
                    Sharpness = settings.Sharpness,
                    LutTransform = imageInfo.LutInfo
                }
            };
            return sfi;
        }
    }
}
