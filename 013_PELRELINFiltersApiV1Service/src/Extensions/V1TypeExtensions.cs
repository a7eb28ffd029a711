using System;
using PELRELIN.FiltersApi.V1.Types;
using BinningMode = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.BinningMode;
using AcquisitionInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.AcquisitionInfo;
using ImageInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.ImageInfo;
using LutInfo = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.LutInfo;
using FiltersImageResource = Evvovik.Melretra.SidexisPlugin.Types.Filters.ImageResource;
using ModalitySession = Evvovik.Melretra.SidexisPlugin.Types.Filters.ModalitySession;
using SidexisFilterInfo = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session.SidexisFilterInfo;
using V1ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;
using V1ImageInfo = PELRELIN.FiltersApi.V1.Types.ImageInfo;
using V1AcquisitionInfo = PELRELIN.FiltersApi.V1.Types.AcquisitionInfo;
using V1LutInfo = PELRELIN.FiltersApi.V1.Types.LutInfo;
using V1BinningMode = PELRELIN.FiltersApi.V1.Types.BinningMode;
using V1EnhancementMode = PELRELIN.FiltersApi.V1.Types.EnhancementMode;
using V1TaskName = PELRELIN.FiltersApi.V1.Types.TaskName;

namespace PELRELIN.FiltersApi.V1.Service.Extensions
{
    internal static class V1TypeExtensions
    {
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

        public static ImageInfo FromV1ImageInfo(this V1ImageInfo imageInfo)
        {
            return new ImageInfo
            {
                AcquisitionInfo = new AcquisitionInfo { Binning = imageInfo.AcquisitionInfo.Binning?.FromV1BinningMode() },
                LutInfo = imageInfo.LutInfo.FromV1LutInfo()
            };
        }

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

        public static BinningMode FromV1BinningMode(this V1BinningMode binningMode)
        {
            switch (binningMode)
            {
                case V1BinningMode.Modus0:
                    return BinningMode.Modus0;
                case V1BinningMode.Modus1:
                    return BinningMode.Modus1;

            }
            throw new InvalidCastException($"Unknown Binning Mode: {binningMode}");
        }

        public static V1BinningMode ToV1BinningMode(this BinningMode binningMode)
        {
            switch (binningMode)
            {
                case BinningMode.Modus0:
                    return V1BinningMode.Modus0;
                case BinningMode.Modus1:
                    return V1BinningMode.Modus1;

            }
            throw new InvalidCastException($"Unknown Binning Mode: {binningMode}");
        }

        // Image Processing
        public static SidexisFilterInfo.SelectFilterParam.EnhancementMode FromV1EnhancementMode(this V1EnhancementMode? enhancementMode)
        {
            switch (enhancementMode)
            {
                case V1EnhancementMode.Perio:
                    return SidexisFilterInfo.SelectFilterParam.EnhancementMode.Perio;
                case V1EnhancementMode.Detail:
                    return SidexisFilterInfo.SelectFilterParam.EnhancementMode.Detail;
                case V1EnhancementMode.Enhanced:
                    return SidexisFilterInfo.SelectFilterParam.EnhancementMode.Enhanced;
                case V1EnhancementMode.Light:
                    return SidexisFilterInfo.SelectFilterParam.EnhancementMode.Light;
            }

            throw new InvalidCastException($"Unknown Enhancement Mode: {enhancementMode}");
        }

        public static SidexisFilterInfo.SupremeFilterParam.TaskName ToSupremeTaskName(this V1TaskName? taskName)
        {
            switch (taskName)
            {
                case V1TaskName.Endo:
                    return SidexisFilterInfo.SupremeFilterParam.TaskName.Endo;
                case V1TaskName.Implant:
                    return SidexisFilterInfo.SupremeFilterParam.TaskName.Implant;
                case V1TaskName.Periodontology:
                    return SidexisFilterInfo.SupremeFilterParam.TaskName.Perio;
                case V1TaskName.Restorative:
                    return SidexisFilterInfo.SupremeFilterParam.TaskName.Restorative;
                case V1TaskName.Surgery:
                    return SidexisFilterInfo.SupremeFilterParam.TaskName.Surgery;
            }
            throw new InvalidCastException($"Unknown task name {taskName}");
        }

        public static SidexisFilterInfo.OmegaFilterParam.OmegaFilterParamSettings ToOmegaTaskName(this V1TaskName? taskName)
        {
            switch (taskName)
            {
                case V1TaskName.Restorative:
                    return SidexisFilterInfo.OmegaFilterParam.OmegaFilterParamSettings.Restorative;
                case V1TaskName.Periodontology:
                    return SidexisFilterInfo.OmegaFilterParam.OmegaFilterParamSettings.Interproximal;
                case V1TaskName.Surgery:
                    return SidexisFilterInfo.OmegaFilterParam.OmegaFilterParamSettings.Surgery;
                case V1TaskName.Endo:
                    return SidexisFilterInfo.OmegaFilterParam.OmegaFilterParamSettings.Endo;
            }
            throw new InvalidCastException($"Unknown task name {taskName}");
        }
    }
}
