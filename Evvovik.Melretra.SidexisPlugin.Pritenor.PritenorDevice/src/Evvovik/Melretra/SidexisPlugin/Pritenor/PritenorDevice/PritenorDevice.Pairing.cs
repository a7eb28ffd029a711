/*
 * The pairing of the unit with this machine and the image read. Pairing makes this machine the unit's
 * client (and its last known client, which the listener's auto-pair looks for); from then on the unit's
 * status events update ImageStatus through OnPritenorDeviceStatus. The COM device kept for the events is
 * _pritenorComDevice, released by Dispose. An image is requested from the unit, its transfer awaited
 * through OnDataReceived, then read with the sensor information as its meta data.
 */
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using System;
using System.Threading;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    public partial class PritenorDevice
    {
        private static readonly TimeSpan ImageTransferTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Pairs the unit with this machine unless another client uses it. Returns whether the unit is
        /// paired afterwards, false when it is not found, and null when Uninitialize cancelled the pairing.
        /// </summary>
        public bool? Initialize(bool isAutoPair)
        {
            isInitializationCancelled = false;
            lock (_lockInitialize)
            {
                var comDevice = ComDevice as PritenorServiceLib.PritenorDevice;
                if (comDevice == null)
                {
                    Log.Error($"Initialize: Pritenor device {DeviceUUID} was not found.");
                    return false;
                }

                if (!comDevice.IsPairedToUs && comDevice.IsInUseByAnyClient)
                {
                    Log.Warn($"Initialize: Pritenor device {DeviceUUID} is in use by {comDevice.Client}.");
                    return false;
                }

                if (_pritenorComDevice == null)
                {
                    _pritenorComDevice = comDevice;
                    _pritenorComDevice.OnDeviceStatus += OnPritenorDeviceStatus;
                }

                if (!comDevice.IsPairedToUs)
                {
                    Log.Info($"Pairing Pritenor device {DeviceUUID} with {Environment.MachineName} (auto-pair: {isAutoPair}).");
                    comDevice.Client = Environment.MachineName;
                    comDevice.LastKnownClient = Environment.MachineName;
                }

                if (isInitializationCancelled)
                {
                    Log.Info($"Initialize: pairing of Pritenor device {DeviceUUID} was cancelled.");
                    return null;
                }

                _isImageLost = false;
                if (comDevice.RequestStatus(out string statusXml) == (int)ErrorCodeEnum.PritenorErrorOk)
                {
                    OnPritenorDeviceStatus(statusXml);
                }

                return IsInitialized;
            }
        }

        /// <summary>
        /// Ends the exposure readiness and the pairing; cancels an Initialize under way. Returns whether the
        /// unit is no longer paired to this machine.
        /// </summary>
        public bool Uninitialize()
        {
            isInitializationCancelled = true;
            lock (_lockInitialize)
            {
                var comDevice = ComDevice;
                if (comDevice == null)
                {
                    ExposureReadiness = false;
                    return false;
                }

                if (comDevice.IsPairedToUs)
                {
                    EnableExposureReadiness(false);
                    Log.Info($"Unpairing Pritenor device {DeviceUUID}.");
                    comDevice.Client = string.Empty;
                }

                ExposureReadiness = false;
                return !comDevice.IsPairedToUs;
            }
        }

        /// <summary>
        /// Requests the image from the unit and reads it once its transfer is complete. A failed transfer
        /// marks the image as lost, so the next ImageRead status offers it again.
        /// </summary>
        public Tuple<byte[], SensorInformation> ReadImage()
        {
            var comDevice = _pritenorComDevice;
            if (comDevice == null || !IsInitialized)
            {
                Log.Error($"ReadImage: Pritenor device {DeviceUUID} is not initialized.");
                return null;
            }

            using (var transferred = new ManualResetEventSlim())
            {
                PritenorServiceLib._IPritenorDeviceEvents_OnDataReceivedEventHandler onDataReceived = (dataId, numBytesReceived, totalBytes) =>
                {
                    if (dataId == (int)RequestDataEnum.ImageData && numBytesReceived >= totalBytes)
                    {
                        transferred.Set();
                    }
                };
                comDevice.OnDataReceived += onDataReceived;
                try
                {
                    var result = comDevice.RequestData((int)RequestDataEnum.ImageData);
                    if (result != (int)ErrorCodeEnum.PritenorErrorOk || !transferred.Wait(ImageTransferTimeout))
                    {
                        Log.Error($"ReadImage: the image transfer failed ({(ErrorCodeEnum)result}).");
                        _isImageLost = true;
                        return null;
                    }

                    result = comDevice.ReadData((int)RequestDataEnum.ImageData, out object data, out string metaData);
                    if (result != (int)ErrorCodeEnum.PritenorErrorOk || !(data is byte[] pixels))
                    {
                        Log.Error($"ReadImage: reading the image failed ({(ErrorCodeEnum)result}).");
                        _isImageLost = true;
                        return null;
                    }

                    _isImageLost = false;
                    var sensorInformation = string.IsNullOrEmpty(metaData)
                        ? ReadSensorInformation()
                        : PritenorSerialization.DeserializeSensorInformation(metaData);
                    return Tuple.Create(pixels, sensorInformation);
                }
                finally
                {
                    comDevice.OnDataReceived -= onDataReceived;
                }
            }
        }
    }
}
