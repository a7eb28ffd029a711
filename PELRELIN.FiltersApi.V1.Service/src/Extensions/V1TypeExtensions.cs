/*
 * Converts between the filter service's public V1 types and the plugin and filter types, in both
 * directions. ToV1ImageResource is the entry point for an image answer. It copies the resource
 * fields, builds the media link, and converts the nested session and image info through the other
 * methods here. The image info converters in turn use the LutInfo and binning converters. The enum
 * converters map case by case and throw InvalidCastException for any value with no case, including
 * null for the nullable ones, so callers must pass values the V1 API defines.
 */
using System;
using PELRELIN.FiltersApi.V1.Types;
using BinningMode = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.BinningMode;
using AcquisitionInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.AcquisitionInfo;
using ImageInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.ImageInfo;
using LutInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.LutInfo;
using FiltersImageResource = Evvovik.Melretra.SidexisPlugin.Types.Filters.ImageResource;
using ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;
using SidexisFilterInfo = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session.SidexisFilterInfo;
using V1ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;
using V1ImageInfo = PELRELIN.FiltersApi.V1.Types.ImageInfo;
using V1AcquisitionInfo = PELRELIN.FiltersApi.V1.Types.AcquisitionInfo;
using V1LutInfo = PELRELIN.FiltersApi.V1.Types.LutInfo;
using V1BinningMode = PELRELIN.FiltersApi.V1.Types.BinningMode;
using V1EnhancementMode = PELRELIN.FiltersApi.V1.Types.EnhancementMode;
using V1TaskName = PELRELIN.FiltersApi.V1.Types.TaskName;
using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.Filters;

namespace PELRELIN.FiltersApi.V1.Service.Extensions
{
    internal static class V1TypeExtensions
    {
        /// <summary>
        /// Both aliases in this file name the same V1 ModalitySession type. This method and
        /// ToV1ModalitySession each return a new instance with ImageId and SessionId copied. A null
        /// argument throws NullReferenceException when its ImageId is read.
        /// </summary>
        public static ModalitySession FromV1ModalitySession(this V1ModalitySession modalitySession)
        {
            return new ModalitySession
            {
                ImageId = modalitySession.ImageId,
                SessionId = modalitySession.SessionId
            };
        }

        public static V1ModalitySession ToV1ModalitySession(this ModalitySession modalitySession)
        {
            return new V1ModalitySession
            {
                ImageId = modalitySession.ImageId,
                SessionId = modalitySession.SessionId
            };
        }

        /// <summary>
        /// Url is routePrefix, "/", Id and "/media" joined: routePrefix "filters/images" and Id
        /// "42" give "filters/images/42/media". A null routePrefix counts as empty in string
        /// concatenation, giving "/42/media". ModalitySession and ImageInfo stay null when the
        /// source's are null.
        /// </summary>
        public static ImageResource ToV1ImageResource(this FiltersImageResource imageResource, string routePrefix)
        {
            return new ImageResource
            {
                Id = imageResource.Id,
                MediaType = imageResource.MediaType,
                CreatedOn = imageResource.CreatedOn,
                Expires = imageResource.Expires,
                Url = routePrefix + "/" + imageResource.Id + "/media",
                ModalitySession = imageResource.ModalitySession?.ToV1ModalitySession(),
                ImageInfo = imageResource.ImageInfo?.ToV1ImageInfo()
            };
        }

        /// <summary>
        /// AcquisitionInfo is always created, with Binning null when the source has no
        /// AcquisitionInfo or no binning. LutInfo is converted without ?. because FromV1LutInfo, as
        /// an extension method, receives a null argument and returns null. A null imageInfo throws
        /// NullReferenceException.
        /// </summary>
        public static ImageInfo FromV1ImageInfo(this V1ImageInfo imageInfo)
        {
            return new ImageInfo
            {
                AcquisitionInfo = new AcquisitionInfo { Binning = imageInfo.AcquisitionInfo?.Binning?.FromV1BinningMode() },
                LutInfo = imageInfo.LutInfo.FromV1LutInfo()
            };
        }

        /// <summary>
        /// Mirrors FromV1ImageInfo: the V1 AcquisitionInfo is always present even when the source
        /// has none, so clients get an object with Binning null rather than a null AcquisitionInfo.
        /// </summary>
        public static V1ImageInfo ToV1ImageInfo(this ImageInfo imageInfo)
        {
            return new V1ImageInfo
            {
                AcquisitionInfo = new V1AcquisitionInfo { Binning = imageInfo.AcquisitionInfo?.Binning?.ToV1BinningMode() },
                LutInfo = imageInfo.LutInfo?.ToV1LutInfo()
            };
        }

        public static LutInfo FromV1LutInfo(this V1LutInfo lutInfo)
        {
            // Null in, null out, so callers can chain this without their own null check.
            if (lutInfo == null)
            {
                return null;
            }

            return new LutInfo
            {
                Gamma = lutInfo.Gamma,
                MaximumGray = lutInfo.MaximumGray,
                MinimumGray = lutInfo.MinimumGray,
                Offset = lutInfo.Offset,
                Slope = lutInfo.Slope,
                TotalGrays = lutInfo.TotalGrays
            };
        }

        public static V1LutInfo ToV1LutInfo(this LutInfo lutInfo)
        {
            if (lutInfo == null)
            {
                return null;
            }

            return new V1LutInfo
            {
                Gamma = lutInfo.Gamma,
                MaximumGray = lutInfo.MaximumGray,
                MinimumGray = lutInfo.MinimumGray,
                Offset = lutInfo.Offset,
                Slope = lutInfo.Slope,
                TotalGrays = lutInfo.TotalGrays
            };
        }

        /// <summary>
        /// Binned2X2 is the only binned V1 value and maps to the plugin's Binned; any other number
        /// cast to the enum reaches the throw.
        /// </summary>
        public static BinningMode FromV1BinningMode(this V1BinningMode binningMode)
        {
            switch (binningMode)
            {
                case V1BinningMode.Unbinned:
                    return BinningMode.Unbinned;
                case V1BinningMode.Binned2X2:
                    return BinningMode.Binned;

            }
            throw new InvalidCastException($"Unknown Binning Mode: {binningMode}");
        }

        /// <summary>
        /// Reverse of FromV1BinningMode, so a round trip keeps the value.
        /// </summary>
        public static V1BinningMode ToV1BinningMode(this BinningMode binningMode)
        {
            switch (binningMode)
            {
                case BinningMode.Unbinned:
                    return V1BinningMode.Unbinned;
                case BinningMode.Binned:
                    return V1BinningMode.Binned2X2;

            }
            throw new InvalidCastException($"Unknown Binning Mode: {binningMode}");
        }

        // Image Processing
        public static SelectFilterInfo.EnhancementMode FromV1EnhancementMode(this V1EnhancementMode? enhancementMode)
        {
            // A null enhancementMode matches no case and throws InvalidCastException, as does any
            // undefined value; the four defined modes map by name.
            switch (enhancementMode)
            {
                case V1EnhancementMode.Smooth:
                    return SelectFilterInfo.EnhancementMode.Smooth;
                case V1EnhancementMode.EdgeLow:
                    return SelectFilterInfo.EnhancementMode.EdgeLow;
                case V1EnhancementMode.EdgeHigh:
                    return SelectFilterInfo.EnhancementMode.EdgeHigh;
                case V1EnhancementMode.EdgePro:
                    return SelectFilterInfo.EnhancementMode.EdgePro;
            }

            throw new InvalidCastException($"Unknown Enhancement Mode: {enhancementMode}");
        }

        public static Supreme33FilterInfo.TaskName ToSupremeTaskName(this V1TaskName? taskName)
        {
            // All five V1 task names have a Supreme33 counterpart; null throws.
            switch (taskName)
            {
                case V1TaskName.General:
                    return Supreme33FilterInfo.TaskName.General;
                case V1TaskName.Endodontic:
                    return Supreme33FilterInfo.TaskName.Endodontic;
                case V1TaskName.Periodontic:
                    return Supreme33FilterInfo.TaskName.Periodontic;
                case V1TaskName.Restorative:
                    return Supreme33FilterInfo.TaskName.Restorative;
                case V1TaskName.Hygiene:
                    return Supreme33FilterInfo.TaskName.Hygiene;
            }
            throw new InvalidCastException($"Unknown task name {taskName}");
        }

        public static OmegaFilterInfo.OmegaFilterParamSettings ToOmegaTaskName(this V1TaskName? taskName)
        {
            // Only four task names map to Omega settings. Hygiene has no case and, like null, ends
            // in InvalidCastException, while ToSupremeTaskName accepts it.
            switch (taskName)
            {
                case V1TaskName.Restorative:
                    return OmegaFilterInfo.OmegaFilterParamSettings.IO7_RESTORATIVE;
                case V1TaskName.Periodontic:
                    return OmegaFilterInfo.OmegaFilterParamSettings.IO7_PERIO;
                case V1TaskName.General:
                    return OmegaFilterInfo.OmegaFilterParamSettings.IO7_GENERALDENTISTRY;
                case V1TaskName.Endodontic:
                    return OmegaFilterInfo.OmegaFilterParamSettings.IO7_ENDO;
            }
            throw new InvalidCastException($"Unknown task name {taskName}");
        }
    }
}
