using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.FleetManagement
{
    /// <summary>
    /// Sends notifications about devices, sensors, images, software start and error events as
    /// outgoing messages.
    /// </summary>
    public interface IFleetManager
    {
        /// <summary>
        /// Sends a message about a device being added or removed.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="added"></param>
        void DeviceAddedRemoved(DeviceInfo device, bool added);

        /// <summary>
        /// Sends a message about a sensor being changed.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="deviceId"></param>
        /// <param name="deviceModification"></param>
        /// <param name="deviceStatus"></param>
        void SensorChanged(SensorInfo sensor, string deviceId, DeviceModification deviceModification, DeviceStatus deviceStatus);
    
        /// <summary>
        /// Sends a message that an image was acquired.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="sessionId"></param>
        void ImageAcquired(ImageInfo image, string sessionId);

        /// <summary>
        /// Sends a message that the SW was just restarted.
        /// </summary>
        void SoftwareStarted();

        /// <summary>
        /// Sends a message that an error event was detected.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="sensorSerial"></param>
        /// <param name="eventDescription"></param>
        /// <param name="eventCode"></param>
        void EventDetected(string deviceId, string sensorSerial, string eventDescription, int eventCode);
    }
}
