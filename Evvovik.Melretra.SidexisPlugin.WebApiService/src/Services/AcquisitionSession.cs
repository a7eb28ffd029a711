using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    /// <summary>
    /// One acquisition session of the AcquisitionManager: its data and owner, the device it is bound to, its status
    /// with the clients subscribed to it, its acquisition info and the images stored in its folder.
    /// </summary>
    public class AcquisitionSession : IAcquisitionSession, IAcquisitionSessionImageProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AcquisitionSession));

        private readonly List<ImageInfo> _images = new List<ImageInfo>();
        private readonly ConcurrentDictionary<ClientSubscription<AcquisitionStatus>, ClientHeartbeatMonitor<AcquisitionStatus>> _subscribers =
            new ConcurrentDictionary<ClientSubscription<AcquisitionStatus>, ClientHeartbeatMonitor<AcquisitionStatus>>();
        private AcquisitionInfo _acquisitionInfo;

        public AcquisitionSession(Types.Acquisition.AcquisitionSession session, string imageFolderUrl, string folder)
        {
            Session = session;
            ImageFolderUrl = imageFolderUrl;
            Folder = folder;
        }

        public string SessionId => Session.SessionId;

        public Types.Acquisition.AcquisitionSession Session { get; }

        public IDevice Device { get; internal set; }

        /// <summary>
        /// The absolute URL of the session folder, ending in a slash.
        /// </summary>
        public string ImageFolderUrl { get; }

        /// <summary>
        /// The physical path of the session folder.
        /// </summary>
        internal string Folder { get; }

        /// <summary>
        /// The handler the session has on its device's image status events, kept to detach it.
        /// </summary>
        internal EventHandler<StatusChangedEventArgs> DeviceStatusHandler { get; set; }

        public AcquisitionStatus Status { get; } = new AcquisitionStatus { State = AcquisitionStatus.AcquisitionState.Idle };

        /// <summary>
        /// Setting it passes its binning on to the device of the session.
        /// </summary>
        public AcquisitionInfo AcquisitionInfo
        {
            get => _acquisitionInfo;
            set
            {
                _acquisitionInfo = value;
                if (value?.Binning != null)
                {
                    Device?.TryUpdateSensorBinning(value.Binning.Value);
                }
            }
        }

        public bool IsReadingImage { get; internal set; }

        public void SubscribeToStatusEvents(ClientSubscription<AcquisitionStatus> client)
        {
            Log.Info($"Adding client to status subscription of session {SessionId}");
            _subscribers.TryAdd(client, new ClientHeartbeatMonitor<AcquisitionStatus>(client));
        }

        public void UnsubscribeFromStatusEvents(ClientSubscription<AcquisitionStatus> client)
        {
            if (_subscribers.TryRemove(client, out var monitor))
            {
                monitor.StopHeartbeatMonitor();
                client.CloseStream();
            }
        }

        /// <summary>
        /// A limit of 0 or less returns all images from start on.
        /// </summary>
        public IEnumerable<ImageInfo> GetImages(int start, int limit)
        {
            lock (_images)
            {
                var page = _images.Skip(Math.Max(start, 0));
                return (limit > 0 ? page.Take(limit) : page).ToList();
            }
        }

        public ImageInfo GetImage(string imageId)
        {
            lock (_images)
            {
                return _images.FirstOrDefault(image => image.Id == imageId);
            }
        }

        /// <summary>
        /// Adds an image to the session, counts it in the status and pushes the status to the subscribers.
        /// </summary>
        public void AddImage(ImageInfo imageInfo)
        {
            lock (_images)
            {
                _images.Add(imageInfo);
                Status.TotalImages = _images.Count;
                Status.LastImageId = imageInfo.Id;
            }
            PushStatus();
        }

        internal void PushStatus()
        {
            foreach (var subscriber in _subscribers.Keys)
            {
                try
                {
                    subscriber.PushEvent(subscriber, Status);
                }
                catch (Exception)
                {
                    Log.Warn($"A client of session {SessionId} has disconnected and is unsubscribed.");
                    UnsubscribeFromStatusEvents(subscriber);
                }
            }
        }

        /// <summary>
        /// Ends the status streams of all subscribers.
        /// </summary>
        internal void CloseSubscriptions()
        {
            foreach (var subscriber in _subscribers.Keys)
            {
                UnsubscribeFromStatusEvents(subscriber);
            }
        }
    }
}
