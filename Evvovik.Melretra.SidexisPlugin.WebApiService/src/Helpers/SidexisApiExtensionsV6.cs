/*
 * Maps between the V6 application-service API types and the plugin's own Sidexis types in both
 * directions. Orders, patients, users, device registrations and acquisition data are copied field
 * by field, enums are converted by numeric cast, and filter parameters are deserialized according
 * to their key. The extension methods call one another: ToOrderInfo uses ToOrderPatientInfo,
 * ToDescriptorInfo and ToUserRoles, and ToAccumulatedAcquisitionInfo passes each filter through
 * ToSidexisFilterInfo. None of them keep state, so they can be called in any order and from any
 * caller.
 */
using System.Linq;
using Evvovik.Api.AppServices.V6.Types.Device;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Order;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Patient;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.UserRoles;
using OrientationMarker = Evvovik.Api.AppServices.V6.Types.Media.OrientationMarker;
using OmegaFilterInfoSerialization = Evvovik.Filters.Omega.V1.Types.FilterInfoSerialization;
using FilterInfo = Evvovik.Api.AppServices.V6.Types.Media.FilterInfo;
using IntraoralSensorOrientation = Evvovik.Api.AppServices.V6.Types.Media.IntraoralSensorOrientation;
using SidexisJawFormEnum = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media.JawFormEnum;
using SidexisTempleWidthEnum = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media.TempleWidthEnum;
using SidexisViewsetDescriptorInfo = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets.DescriptorInfo;
using ApiJawFormEnum = Evvovik.Api.AppServices.V6.Types.Media.JawFormEnum;
using ApiTempleWidthEnum = Evvovik.Api.AppServices.V6.Types.Media.TempleWidthEnum;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    // IMPORTANT: The DependencyHandling requires extension methods to be defined internally,
    // otherwise defining the-same-extension method across multiple apis will lead to conflicts!
    internal static class SidexisApiExtensionsV6
    {
        /// <summary>
        /// Copies an API order into the plugin type. Patient is converted without a null check, so
        /// a null Patient makes ToOrderPatientInfo throw when it reads Id. OrderMediaType,
        /// IndicatingDoctor and RadiologyTech use ?. and stay null when the source has none.
        /// </summary>
        public static OrderInfo ToOrderInfo(this Evvovik.Api.AppServices.V6.Types.Order.OrderInfo that)
        {
            return new OrderInfo
            {
                Id = that.Id,
                RequestingStation = that.RequestingStation,
                CreationTimeStamp = that.CreationTimeStamp,
                Patient = that.Patient.ToOrderPatientInfo(),
                OrderMediaType = that.OrderMediaType?.ToDescriptorInfo(),
                State = that.State,
                ExternalOrderId = that.ExternalOrderId,
                ExternalAccessionNumber = that.ExternalAccessionNumber,
                IndicatingDoctor = that.IndicatingDoctor?.ToUserRoles(),
                RadiologyTech = that.RadiologyTech?.ToUserRoles(),
                AnatomicRegions = that.AnatomicRegions,
                Reason = that.Reason,
                ExecutionMode = that.ExecutionMode,
                ScanMode = that.ScanMode
            };
        }

        /// <summary>
        /// Copies a patient field for field. Only AttendingDoctor is converted, through
        /// ToUserRoles, and it stays null when the source has none.
        /// </summary>
        public static PatientInfo ToPatientInfo(this Evvovik.Api.AppServices.V6.Types.Patient.PatientInfo that)
        {
            return new PatientInfo
            {
                Id = that.Id,
                CardId = that.CardId,
                FirstName = that.FirstName,
                LastName = that.LastName,
                Sex = that.Sex,
                BirthDate = that.BirthDate,
                Birthplace = that.Birthplace,
                EntryDate = that.EntryDate,
                InsuranceNumber = that.InsuranceNumber,
                IsReadOnly = that.IsReadOnly,
                LastMediaDate = that.LastMediaDate,
                AttendingDoctor = that.AttendingDoctor?.ToUserRoles(),
                MediaListUrl = that.MediaListUrl
            };
        }

        /// <summary>
        /// Same mapping as ToPatientInfo plus the two pregnancy fields; ToOrderInfo calls it for
        /// the order's patient.
        /// </summary>
        public static OrderPatientInfo ToOrderPatientInfo(this Evvovik.Api.AppServices.V6.Types.Order.OrderPatientInfo that)
        {
            return new OrderPatientInfo
            {
                Id = that.Id,
                CardId = that.CardId,
                FirstName = that.FirstName,
                LastName = that.LastName,
                Sex = that.Sex,
                BirthDate = that.BirthDate,
                Birthplace = that.Birthplace,
                EntryDate = that.EntryDate,
                InsuranceNumber = that.InsuranceNumber,
                IsReadOnly = that.IsReadOnly,
                LastMediaDate = that.LastMediaDate,
                AttendingDoctor = that.AttendingDoctor?.ToUserRoles(),
                MediaListUrl = that.MediaListUrl,
                IsPatientPregnant = that.IsPatientPregnant,
                WeekOfPregnancy = that.WeekOfPregnancy
            };
        }

        /// <summary>
        /// Keeps only the three name fields of the descriptor.
        /// </summary>
        public static SidexisViewsetDescriptorInfo ToDescriptorInfo(this Evvovik.Api.AppServices.V6.Types.Media.DescriptorInfo that)
        {
            return new SidexisViewsetDescriptorInfo
            {
                LogicalName = that.LogicalName,
                ShortName = that.ShortName,
                VerboseName = that.VerboseName
            };
        }

        /// <summary>
        /// Roles is converted with a lazy Select that casts each value by its number. The casts run
        /// only when a consumer enumerates Roles, and they run again on every enumeration; a null
        /// Roles stays null.
        /// </summary>
        public static UserRoles ToUserRoles(this Evvovik.Api.AppServices.V6.Types.UsersAndRoles.UserInfo that)
        {
            return new UserRoles
            {
                Guid = that.Guid,
                FirstName = that.FirstName,
                LastName = that.LastName,
                Roles = that.Roles?.Select(r => (Roles)r)
            };
        }

        /// <summary>
        /// Converts from the degrees that the client wants to have applied by sidexis to what sidexis returns.
        /// </summary>
        /// <param name="that">Degrees that the client wants to be rotated.</param>
        /// <returns>The <see cref="IntraoralSensorOrientation"/> that sidexis returns.</returns>
        public static IntraoralSensorOrientation ToIntraoralSensorOrientation(this int that)
        {
            // Integer division truncates toward zero, so 270 gives 3, 90 gives 1 and 135 also
            // gives 1, dropping any remainder below 90 before the cast. The cast itself does not
            // check that the quotient is a defined enum member.
            return (IntraoralSensorOrientation)(that / 90);
        }

        /// <summary>
        /// Converts from the <see cref="IntraoralSensorOrientation"/> that sidexis returns to the degrees that the client wants to have applied.
        /// </summary>
        /// <param name="that">The <see cref="IntraoralSensorOrientation"/> that sidexis returns.</param>
        /// <returns>Degrees that the client can to be rotated.</returns>
        public static int ToRotationDegrees(this IntraoralSensorOrientation that)
        {
            // Reverses the division above by multiplying the enum's numeric value by 90, so value
            // 3 becomes 270. A request of 135 degrees therefore comes back as 90 after a round
            // trip through both methods.
            return ((int)that) * 90;
        }

        /// <summary>
        /// Converts from the filter info that sidexis returns to the filter info that a workplugin supports.
        /// </summary>
        /// <param name="filterInfo">The filter info from the API V6.</param>
        /// <returns>The filter info that the plugin framework supports.</returns>
        public static SidexisFilterInfo ToSidexisFilterInfo(this FilterInfo filterInfo)
        {
            // A missing filter maps to null instead of throwing, which lets
            // ToAccumulatedAcquisitionInfo pass null entries straight through.
            if (filterInfo == null)
            {
                return null;
            }

            // The key decides which deserializer reads the parameter, and the keys are tested in
            // this order with the first match winning. Here the raw parameter is deserialized into
            // a select-filter object and then converted to the plugin parameter type, while the
            // key itself is kept unchanged.
            if (filterInfo.FilterKey == SidexisFilterInfo.SelectFilterParam.FILTER_KEY)
            {
                return new SidexisFilterInfo
                {
                    FilterKey = filterInfo.FilterKey,
                    FilterParameter = FilterInfoSerialization.DeserializeSelectFilterInfo(
                        filterInfo.FilterParameter).ToSelectFilterParam()
                };
            }

            // Same pattern for the supreme key, using the Supreme33 deserializer.
            if (filterInfo.FilterKey == SidexisFilterInfo.SupremeFilterParam.FILTER_KEY)
            {
                return new SidexisFilterInfo
                {
                    FilterKey = filterInfo.FilterKey,
                    FilterParameter = FilterInfoSerialization.DeserializeSupreme33FilterInfo(
                        filterInfo.FilterParameter).ToSupremeFilterParam()
                };
            }

            // The omega parameter is read by the Omega V1 serializer imported under an alias, not
            // by the FilterInfoSerialization used in the two branches above.
            if (filterInfo.FilterKey == SidexisFilterInfo.OmegaFilterParam.FILTER_KEY)
            {
                return new SidexisFilterInfo
                {
                    FilterKey = filterInfo.FilterKey,
                    FilterParameter = OmegaFilterInfoSerialization.DeserializeOmegaFilterInfo(
                        filterInfo.FilterParameter).ToOmegaFilterParam()
                };
            }

            // Any other key yields null, so callers get null rather than an error for filters this
            // mapping does not know.
            return null;
        }

        /// <summary>
        /// Builds the V6 device registration from the contract type. CurrentDeviceState, take types
        /// and scan modes are cast by number, so both sets of enums must keep matching numeric
        /// values. AcceptedTakeTypes, UserDefinedInformation and SupportedScanModes go through
        /// Enumerable.Select without a null check, so a null collection throws
        /// ArgumentNullException, while an empty one gives an empty array.
        /// </summary>
        public static DeviceRegistrationInfo FromDeviceRegistrationInfo(this Contracts.DeviceRegistration.DeviceRegistrationInfo that)
        {
            return new DeviceRegistrationInfo
            {
                Uid = that.Uid,
                DisplayName = that.DisplayName,
                DeviceImage = that.DeviceImage,
                CurrentDeviceState = (Evvovik.Api.AppServices.V6.Types.Device.DeviceState)that.CurrentDeviceState,
                ExclusivelyBoundMachineNames = that.ExclusivelyBoundMachineNames,
                AcceptedTakeTypes = that.AcceptedTakeTypes.Select(
                    (takeType) => (Evvovik.Api.AppServices.V6.Types.Media.ClassicTakeType)takeType).ToArray(),
                AuthenticationUrl = that.AuthenticationUrl,
                AcquisitionViewUrl = that.AcquisitionViewUrl,
                UseWholeSpaceForAcquisitionView = that.UseWholeSpaceForAcquisitionView,
                SettingsViewUrl = that.SettingsViewUrl,
                DeviceStatusUrl = that.DeviceStatusUrl,
                Location = that.Location,
                UserDefinedInformation = that.UserDefinedInformation.Select(
                    (x) => new Evvovik.Api.AppServices.V6.Types.Device.UserDefinedInformation
                    {
                        Key = x.Key,
                        Value = x.Value
                    }).ToArray(),
                SupportedScanModes = that.SupportedScanModes.Select(
                    (scanMode) => (Evvovik.Api.AppServices.V6.Types.Device.ScanMode)scanMode).ToArray(),
                Secret = that.Secret,
                ServerThumbprint = that.ServerThumbprint,
                ShowInSettings = that.ShowInSettings
            };
        }

        /// <summary>
        /// Mirrors FromDeviceRegistrationInfo in the other direction, with the same numeric enum
        /// casts and the same rule that the three collections must not be null. Each collection is
        /// materialized with ToArray, and UserDefinedInformation entries are new objects, so the
        /// result does not depend on those source collections after this call.
        /// </summary>
        public static Contracts.DeviceRegistration.DeviceRegistrationInfo ToDeviceRegistrationInfo(this DeviceRegistrationInfo that)
        {
            return new Contracts.DeviceRegistration.DeviceRegistrationInfo
            {
                Uid = that.Uid,
                DisplayName = that.DisplayName,
                DeviceImage = that.DeviceImage,
                CurrentDeviceState = (Contracts.DeviceRegistration.DeviceState)that.CurrentDeviceState,
                ExclusivelyBoundMachineNames = that.ExclusivelyBoundMachineNames,
                AcceptedTakeTypes = that.AcceptedTakeTypes.Select(
                    (takeType) => (Contracts.DeviceRegistration.ClassicTakeType)takeType).ToArray(),
                AuthenticationUrl = that.AuthenticationUrl,
                AcquisitionViewUrl = that.AcquisitionViewUrl,
                UseWholeSpaceForAcquisitionView = that.UseWholeSpaceForAcquisitionView,
                SettingsViewUrl = that.SettingsViewUrl,
                DeviceStatusUrl = that.DeviceStatusUrl,
                Location = that.Location,
                UserDefinedInformation = that.UserDefinedInformation.Select(
                    (x) => new Contracts.DeviceRegistration.UserDefinedInformation
                    {
                        Key = x.Key,
                        Value = x.Value
                    }).ToArray(),
                SupportedScanModes = that.SupportedScanModes.Select(
                    (scanMode) => (Contracts.DeviceRegistration.ScanMode)scanMode).ToArray(),
                Secret = that.Secret,
                ServerThumbprint = that.ServerThumbprint,
                ShowInSettings = that.ShowInSettings
            };
        }

        /// <summary>
        /// JawForm and TempleWidth are cast between the API and Sidexis enums by numeric value, and
        /// null stays null. FilterInfos sends every entry through ToSidexisFilterInfo, so an
        /// unrecognized key or a null entry becomes a null element in the array rather than being
        /// removed. A null FilterInfos list stays null.
        /// </summary>
        public static AccumulatedAcquisitionInfo ToAccumulatedAcquisitionInfo(
            this Evvovik.Api.AppServices.V6.Types.Media.AccumulatedAcquisitionInfo that)
        {
            // Each of the four nested blocks is rebuilt only when present in the source and is
            // null otherwise. Rotation is copied unchanged, not converted through
            // ToRotationDegrees.
            return new AccumulatedAcquisitionInfo
            {
                GeneralAcquisitionInfo = that.GeneralAcquisitionInfo != null ? new GeneralAcquisitionInfo
                {
                    DeviceSerial = that.GeneralAcquisitionInfo?.DeviceSerial,
                    AcquisitionWasInterrupted = that.GeneralAcquisitionInfo?.AcquisitionWasInterrupted,
                    CameraSerial = that.GeneralAcquisitionInfo?.CameraSerial,
                    SequenceId = that.GeneralAcquisitionInfo?.SequenceId,
                    JawForm = that.GeneralAcquisitionInfo?.JawForm != null
                        ? (SidexisJawFormEnum?)that.GeneralAcquisitionInfo.JawForm
                        : null,
                    ForheadBrace = that.GeneralAcquisitionInfo?.ForheadBrace,
                    TempleWidth = that.GeneralAcquisitionInfo?.TempleWidth != null
                        ? (SidexisTempleWidthEnum?)that.GeneralAcquisitionInfo.TempleWidth
                        : null,
                    TripodPosition = that.GeneralAcquisitionInfo?.TripodPosition,
                    TubeSerial = that.GeneralAcquisitionInfo?.TubeSerial,
                    XRayTubeVoltage = that.GeneralAcquisitionInfo?.XRayTubeVoltage,
                    ExposureTime = that.GeneralAcquisitionInfo?.ExposureTime,
                    ImageAreaDoseProduct = that.GeneralAcquisitionInfo?.ImageAreaDoseProduct,
                    Vendor = that.GeneralAcquisitionInfo?.Vendor,
                    ImageProcessingSoftwareVersion = that.GeneralAcquisitionInfo?.ImageProcessingSoftwareVersion,
                    DeviceFirmwareVersion = that.GeneralAcquisitionInfo?.DeviceFirmwareVersion,
                    DeviceDriverSoftwareVersion = that.GeneralAcquisitionInfo?.DeviceDriverSoftwareVersion,
                    Hardware = that.GeneralAcquisitionInfo?.Hardware,
                    AcquisitionDateTime = that.GeneralAcquisitionInfo?.AcquisitionDateTime,
                    XRayTubeCurrent = that.GeneralAcquisitionInfo?.XRayTubeCurrent,
                    DiaphragmSerial = that.GeneralAcquisitionInfo?.DiaphragmSerial
                } : null,
                OrientationMarker = that.OrientationMarker != null ? new OrientationMarker
                {
                    LRMark = that.OrientationMarker.LRMark,
                    LogicalPosition = that.OrientationMarker.LogicalPosition
                } : null,
                Rotation = that.Rotation,
                ImageProcessingHints = that.ImageProcessingHints != null ? new ImageProcessingHints
                {
                    Brightness = that.ImageProcessingHints?.Brightness,
                    Contrast = that.ImageProcessingHints?.Contrast,
                    FilterInfos = that.ImageProcessingHints?.FilterInfos?.Select(
                        (info) => info.ToSidexisFilterInfo()).ToArray()
                } : null,
                ExposureQuality = that.ExposureQuality != null ? new ExposureQuality
                {
                    Low = that.ExposureQuality.Low,
                    High = that.ExposureQuality.High,
                    Optimum = that.ExposureQuality.Optimum,
                    Value = that.ExposureQuality.Value,
                } : null,
            };
        }
    }
}
