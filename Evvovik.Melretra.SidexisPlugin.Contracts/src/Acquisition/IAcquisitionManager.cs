/*
 * Declares how acquisition sessions are managed. A session is started from an
 * AcquisitionSessionInfo, then found, updated, bound to a device and ended by its string id. Each
 * acquired image is announced with its session id. Cleanup of a session folder can be scheduled
 * after a delay.
 */
using System;
using System.Collections.Generic;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition
{
    public delegate void ImageAcquired(ImageInfo image, string sessionId);
    /// <summary>
    /// Returns bool, so if several handlers subscribe to the multicast event, invoking it yields
    /// only the last handler's answer.
    /// </summary>
    public delegate bool CanDeleteSessionData(string sessionId);

    public interface IAcquisitionManager : IDisposable
    {
        /// <summary>
        /// Triggered when a new image is acquired.
        /// </summary>
        event ImageAcquired OnImageAcquired;

        event CanDeleteSessionData OnCanDeleteSessionData;

        IEnumerable<IAcquisitionSession> GetActiveSessions();

        IAcquisitionSession GetSession(string sessionId);

        /// <summary>
        /// Gets selected session.
        /// </summary>
        /// <param name="acquisitionSessionInfo">Session information.</param>
        /// <returns></returns>
        IAcquisitionSession StartSession(AcquisitionSessionInfo acquisitionSessionInfo);

        AcquisitionSession UpdateSession(string sessionId, AcquisitionSessionInfo acquisitionSessionInfo);

        bool SetDeviceForSession(string sessionId, IDevice device);

        void EndSession(string sessionId);

        bool HasAvailableDriveSpace();

        bool ScheduleSessionCleanup(TimeSpan delay, string sessionId, string sessionFolder);

    }
}
