/*
 * Converts between the Sidexis plugin's device and acquisition types and the V1 API types, as
 * extension methods that hold no state. Most methods go from plugin to V1 for responses, while
 * ToAcquisitionSessionInfo, ToBinningMode and ToAcquisitionInfo go from V1 to plugin for incoming
 * requests. Composite converters build a new object field by field and call the enum and nested
 * converters for their parts. Optional nested parts go through null-conditional calls, so a
 * missing part stays null rather than throwing. Each enum converter maps named values case by case
 * and sends any unlisted value to a fixed fallback.
 */
using PELRELIN.ModalityApi.V1.Types;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Acquisition = Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Devices = Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace PELRELIN.ModalityApi.V1.Service.Extensions
{
    /// <summary>
    /// Internal, so these conversions are reachable only from this assembly.
    /// </summary>
    internal static class V1TypeExtensions
    {
        #region Devices

        /// <summary>
        /// Maps each named plugin status to the V1 value of the same name; the receiver is an enum,
        /// so this call cannot fail on null.
        /// </summary>
        public static Types.DeviceStatus ToV1DeviceStatus(
            this Devices.DeviceStatus status)
        {
            switch (status)
            {
                case Devices.DeviceStatus.NotPlugged:
                    return Types.DeviceStatus.NotPlugged;
                case Devices.DeviceStatus.Ready:
                    return Types.DeviceStatus.Ready;
                case Devices.DeviceStatus.Busy:
                    return Types.DeviceStatus.Busy;
                case Devices.DeviceStatus.Error:
                    return Types.DeviceStatus.Error;
                // Any value outside the four named cases, such as an integer cast to the enum, is
                // reported as Error, so an unknown device state never shows as Ready.
                default:
                    return Types.DeviceStatus.Error;
            }
        }

        /// <summary>
        /// The receiver must not be null, because its members are read directly and a null would
        /// throw NullReferenceException. Status goes through ToV1DeviceStatus, and Battery is null
        /// whenever the plugin reports no BatteryInfo.
        /// </summary>
        public static Types.DeviceInfo ToV1DeviceInfo(
            this Evvovik.Melretra.SidexisPlugin.Types.Devices.DeviceInfo deviceInfo)
        {
            return new Types.DeviceInfo
            {
                DeviceId = deviceInfo.DeviceId,
                Name = deviceInfo.Name,
                IconUrl = deviceInfo.IconUrl,
                HasSensor = deviceInfo.HasSensor,
                Status = deviceInfo.Status.ToV1DeviceStatus(),
                InterfaceType = deviceInfo.InterfaceType,
                ModelName = deviceInfo.ModelName,
                SerialNumber = deviceInfo.SerialNumber,
                Version = deviceInfo.Version,
                Battery = deviceInfo.BatteryInfo?.ToV1BatteryInfo()
            };
        }

        /// <summary>
        /// Maps Low, Medium and High to their V1 names; the fallback differs from the device status
        /// converter.
        /// </summary>
        public static Types.BatteryLevel ToV1BatteryLevel(
            this Evvovik.Melretra.SidexisPlugin.Types.Devices.BatteryLevel batteryLevel)
        {
            switch (batteryLevel)
            {
                case Evvovik.Melretra.SidexisPlugin.Types.Devices.BatteryLevel.Low:
                    return Types.BatteryLevel.Low;
                case Evvovik.Melretra.SidexisPlugin.Types.Devices.BatteryLevel.Medium:
                    return Types.BatteryLevel.Medium;
                case Evvovik.Melretra.SidexisPlugin.Types.Devices.BatteryLevel.High:
                    return Types.BatteryLevel.High;
                // An unlisted level is reported as Medium rather than as an error.
                default:
                    return Types.BatteryLevel.Medium;
            }
        }


        /// <summary>
        /// HasBattery and PercentRemaining are copied as they are, and Level is mapped on its own,
        /// so nothing here checks that the level agrees with the percentage.
        /// </summary>
        public static Types.BatteryInfo ToV1BatteryInfo(
            this Evvovik.Melretra.SidexisPlugin.Types.Devices.BatteryInfo batteryInfo)
        {
            return new Types.BatteryInfo
            {
                HasBattery = batteryInfo.HasBattery,
                PercentRemaining = batteryInfo.PercentRemaining,
                Level = batteryInfo.Level.ToV1BatteryLevel()
            };
        }

        /// <summary>
        /// A straight field-by-field copy with no enum mapping, so the size and dimension values
        /// keep the plugin's units and types.
        /// </summary>
        public static Types.SensorInfo ToV1SensorInfo(
            this Evvovik.Melretra.SidexisPlugin.Types.Devices.SensorInfo sensorInfo)
        {
            return new Types.SensorInfo
            {
                ModelName = sensorInfo.ModelName,
                SerialNumber = sensorInfo.SerialNumber,
                Brand = sensorInfo.Brand,
                Family = sensorInfo.Family,
                Size = sensorInfo.Size,
                Width = sensorInfo.Width,
                Height = sensorInfo.Height,
                SupportsBinning = sensorInfo.SupportsBinning,
                Version = sensorInfo.Version,
            };
        }

        #endregion Devices

        #region Acquisition

        /// <summary>
        /// Runs in the request direction, turning a V1 session request into the plugin type; only
        /// DeviceId, ClientName and Context are carried over.
        /// </summary>
        public static Acquisition.AcquisitionSessionInfo ToAcquisitionSessionInfo(
            this Types.AcquisitionSessionInfo acquisitionSessionInfo)
        {
            return new Acquisition.AcquisitionSessionInfo()
            {
                DeviceId = acquisitionSessionInfo.DeviceId,
                ClientName = acquisitionSessionInfo.ClientName,
                Context = acquisitionSessionInfo.Context
            };
        }

        /// <summary>
        /// Runs in the response direction and, unlike the request type, also carries SessionId and
        /// CreatedOn from the plugin session.
        /// </summary>
        public static Types.AcquisitionSession ToV1AcquisitionSession(
            this Acquisition.AcquisitionSession acquisitionSession)
        {
            return new Types.AcquisitionSession
            {
                SessionId = acquisitionSession.SessionId,
                DeviceId = acquisitionSession.DeviceId,
                ClientName = acquisitionSession.ClientName,
                CreatedOn = acquisitionSession.CreatedOn,
                Context = acquisitionSession.Context
            };
        }

        /// <summary>
        /// Each of the thirteen named plugin states maps to the V1 state of the same name.
        /// </summary>
        public static Types.AcquisitionStatus.AcquisitionState ToV1AcquisitionState(
            this Acquisition.AcquisitionStatus.AcquisitionState state)
        {
            switch (state)
            {
                case Acquisition.AcquisitionStatus.AcquisitionState.Idle:
                    return Types.AcquisitionStatus.AcquisitionState.Idle;
                case Acquisition.AcquisitionStatus.AcquisitionState.Standby:
                    return Types.AcquisitionStatus.AcquisitionState.Standby;
                case Acquisition.AcquisitionStatus.AcquisitionState.Active:
                    return Types.AcquisitionStatus.AcquisitionState.Active;
                case Acquisition.AcquisitionStatus.AcquisitionState.Exposing:
                    return Types.AcquisitionStatus.AcquisitionState.Exposing;
                case Acquisition.AcquisitionStatus.AcquisitionState.Exposed:
                    return Types.AcquisitionStatus.AcquisitionState.Exposed;
                case Acquisition.AcquisitionStatus.AcquisitionState.Sampling:
                    return Types.AcquisitionStatus.AcquisitionState.Sampling;
                case Acquisition.AcquisitionStatus.AcquisitionState.Sampled:
                    return Types.AcquisitionStatus.AcquisitionState.Sampled;
                case Acquisition.AcquisitionStatus.AcquisitionState.Reading:
                    return Types.AcquisitionStatus.AcquisitionState.Reading;
                case Acquisition.AcquisitionStatus.AcquisitionState.Readed:
                    return Types.AcquisitionStatus.AcquisitionState.Readed;
                case Acquisition.AcquisitionStatus.AcquisitionState.Setup:
                    return Types.AcquisitionStatus.AcquisitionState.Setup;
                case Acquisition.AcquisitionStatus.AcquisitionState.Ready:
                    return Types.AcquisitionStatus.AcquisitionState.Ready;
                case Acquisition.AcquisitionStatus.AcquisitionState.Downloaded:
                    return Types.AcquisitionStatus.AcquisitionState.Downloaded;
                case Acquisition.AcquisitionStatus.AcquisitionState.Error:
                    return Types.AcquisitionStatus.AcquisitionState.Error;
                // Unlike the device status mapping, an unknown acquisition state falls back to
                // Idle, not Error.
                default:
                    return Types.AcquisitionStatus.AcquisitionState.Idle;
            }
        }

        /// <summary>
        /// Ready is copied as its own flag next to State, so the two come from separate plugin
        /// fields and are not derived from each other.
        /// </summary>
        public static Types.AcquisitionStatus ToV1AcquisitionStatus(
            this Acquisition.AcquisitionStatus status)
        {
            return new Types.AcquisitionStatus
            {
                LastImageId = status.LastImageId,
                Ready = status.Ready,
                State = status.State.ToV1AcquisitionState(),
                TotalImages = status.TotalImages
            };
        }

        /// <summary>
        /// The names differ between the two sides: plugin Unbinned becomes V1 Default and plugin
        /// Binned becomes V1 Super. Together with ToBinningMode, both named values survive a round
        /// trip unchanged.
        /// </summary>
        public static Types.BinningMode ToV1BinningMode(
            this Acquisition.BinningMode binningMode)
        {
            switch (binningMode)
            {
                case Acquisition.BinningMode.Unbinned:
                    return Types.BinningMode.Default;
                case Acquisition.BinningMode.Binned:
                    return Types.BinningMode.Super;
                default:
                    return Types.BinningMode.Default;
            }
        }

        public static Types.AcquisitionInfo ToV1AcquisitionInfo(
            this Evvovik.Melretra.SidexisPlugin.Types.Acquisition.AcquisitionInfo info)
        {
            // Binning is nullable, and the null-conditional call keeps an unset mode as null
            // instead of turning it into Default.
            return new Types.AcquisitionInfo
            {
                Enable = info.Enable,
                Rotation = info.Rotation,
                Binning = info.Binning?.ToV1BinningMode(),
                ApplyLut = info.ApplyLut,
                Context = info.Context
            };
        }

        /// <summary>
        /// The inverse of ToV1BinningMode: V1 Default becomes Unbinned and V1 Super becomes Binned.
        /// </summary>
        public static Acquisition.BinningMode ToBinningMode(
            this Types.BinningMode binningMode)
        {
            switch (binningMode)
            {
                case Types.BinningMode.Default:
                    return Acquisition.BinningMode.Unbinned;
                case Types.BinningMode.Super:
                    return Acquisition.BinningMode.Binned;
                // A V1 binning mode with no plugin counterpart is sent to the device as Unbinned,
                // with no error for the caller.
                default:
                    return Acquisition.BinningMode.Unbinned;
            }
        }

        /// <summary>
        /// Mirrors ToV1AcquisitionInfo in the request direction, with the same five fields and the
        /// same handling of a null Binning.
        /// </summary>
        public static Acquisition.AcquisitionInfo ToAcquisitionInfo(this Types.AcquisitionInfo info)
        {
            return new Acquisition.AcquisitionInfo
            {
                Enable = info.Enable,
                Rotation = info.Rotation,
                Binning = info.Binning?.ToBinningMode(),
                ApplyLut = info.ApplyLut,
                Context = info.Context
            };
        }

        /// <summary>
        /// The plugin calls this data ExposureQuality and V1 calls it ExposureInfo; all six values
        /// are copied unchanged.
        /// </summary>
        public static Types.ExposureInfo ToV1ExposureInfo(
            this ExposureQuality exposureQuality)
        {
            return new Types.ExposureInfo
            {
                Min = exposureQuality.Min,
                Max = exposureQuality.Max,
                High = exposureQuality.High,
                Low = exposureQuality.Low,
                Optimum = exposureQuality.Optimum,
                Value = exposureQuality.Value
            };
        }

        /// <summary>
        /// Copies the six lookup-table values unchanged, with no conversion or validation.
        /// </summary>
        public static Types.LutInfo ToV1LutInfo(
            this Acquisition.LutInfo lutInfo)
        {
            return new Types.LutInfo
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
        /// Copies the algorithm name and the hash value as they are.
        /// </summary>
        public static Types.HashInfo ToV1HashInfo(
            this Acquisition.HashInfo hashInfo)
        {
            return new Types.HashInfo
            {
                Alg = hashInfo.Alg,
                Hash = hashInfo.Hash
            };
        }

        /// <summary>
        /// The URLs are built from the routePrefix, sessionId and imageId arguments, not from
        /// imageInfo.Id, so the caller has to pass the identifiers the routes expect. The values
        /// are inserted without encoding.
        /// </summary>
        public static Types.ImageInfo ToV1ImageInfo(
            this Acquisition.ImageInfo imageInfo,
            string routePrefix,
            string sessionId,
            string imageId)
        {
            return new Types.ImageInfo
            {
                Id = imageInfo.Id,
                Width = imageInfo.Width,
                Height = imageInfo.Height,
                BitsPerPixel = imageInfo.BitsPerPixel,
                BytesPerPixel = imageInfo.BytesPerPixel,
                PixelSizeX = imageInfo.PixelSizeX,
                PixelSizeY = imageInfo.PixelSizeY,
                PixelHash = imageInfo.PixelHash?.ToV1HashInfo(),
                PreviewUrl = $"{routePrefix}/{sessionId}/images/{imageId}/preview",
                ImageUrl = $"{routePrefix}/{sessionId}/images/{imageId}/media",
                DeviceInfo = imageInfo.DeviceInfo?.ToV1DeviceInfo(),
                SensorInfo = imageInfo.SensorInfo?.ToV1SensorInfo(),
                AcquisitionInfo = imageInfo.AcquisitionInfo?.ToV1AcquisitionInfo(),
                LutInfo = imageInfo.LutInfo?.ToV1LutInfo(),
                ExposureInfo = imageInfo.ExposureInfo?.ToV1ExposureInfo(),
                CreatedOn = imageInfo.CreatedOn,
            };
        }

        #endregion Acquisition
    }
}
