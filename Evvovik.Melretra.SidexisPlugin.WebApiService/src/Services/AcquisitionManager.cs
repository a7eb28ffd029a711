/*
 * Keeps the active acquisition sessions by id. A session is started for a client and owner, gets a folder of its
 * own under the media path of the web host, and may be bound to one device. Binding a device initializes it,
 * applies the session's binning and arms it for exposure; from then on the device's image status drives the
 * session status, and when the device reports an image, the image is read on a background task, stored with a
 * preview in the session folder, added to the session and announced through OnImageAcquired. Ending a session
 * releases its device, closes its status streams and schedules the deletion of its folder, which every
 * OnCanDeleteSessionData subscriber must allow.
 * The image step goes through WPF (ReadImageResult holds a BitmapSource): it lives in the methods below
 * ReadAndStoreImage, so that the rest of the class loads and runs where WPF does not.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    /// <summary>
    /// Sessions live in a ConcurrentDictionary keyed by session id, while every change to which
    /// device a session holds runs under _deviceLock, so two sessions never end up bound to one
    /// device.
    /// </summary>
    public class AcquisitionManager : IAcquisitionManager
    {
        /// <summary>
        /// Shared by all instances; the messages carry session and device ids so that interleaved
        /// sessions can be told apart.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AcquisitionManager));

        /// <summary>
        /// How long the folder of an ended session is kept, so that clients can still fetch its images.
        /// </summary>
        private static readonly TimeSpan SessionCleanupDelay = TimeSpan.FromMinutes(5);

        /// <summary>
        /// A new session needs this much free space on the drive of the media folder.
        /// </summary>
        private const long MinimumFreeDriveSpace = 100L * 1024 * 1024;

        /// <summary>
        /// The longest side of an image preview, in pixels.
        /// </summary>
        private const int PreviewSize = 512;

        /// <summary>
        /// Supplies devices by id and raises OnDeviceRemoved, which the constructor subscribes to
        /// and Dispose detaches.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Turns the media virtual path into the session folder's URL and physical path, and
        /// locates the drive checked for free space.
        /// </summary>
        private readonly IWebHostMapper _webHostMapper;
        private readonly ConcurrentDictionary<string, AcquisitionSession> _sessions = new ConcurrentDictionary<string, AcquisitionSession>();
        /// <summary>
        /// Every pending cleanup delay waits on this token, so Dispose can cancel them all at once
        /// and leave their folders on disk.
        /// </summary>
        private readonly CancellationTokenSource _cleanupCancellation = new CancellationTokenSource();
        /// <summary>
        /// Guards binding and releasing devices across SetDeviceForSession, EndSession, Dispose and
        /// OnDeviceRemoved, so that the search for a holder session and the rebinding happen as one
        /// step.
        /// </summary>
        private readonly object _deviceLock = new object();
        /// <summary>
        /// Once set, no new cleanup is scheduled and a second Dispose returns at once.
        /// </summary>
        private bool _disposed;

        public event ImageAcquired OnImageAcquired;

        public event CanDeleteSessionData OnCanDeleteSessionData;

        /// <summary>
        /// The manager stays subscribed to device removal until Dispose, so a device unplugged
        /// mid-session is detached from every session bound to it.
        /// </summary>
        public AcquisitionManager(IDeviceManager deviceManager, IWebHostMapper webHostMapper)
        {
            _deviceManager = deviceManager;
            _webHostMapper = webHostMapper;
            _deviceManager.OnDeviceRemoved += OnDeviceRemoved;
        }

        public IEnumerable<IAcquisitionSession> GetActiveSessions()
        {
            // Returns a snapshot list, so callers can enumerate it while sessions are started or
            // ended concurrently.
            return _sessions.Values.ToList();
        }

        public IAcquisitionSession GetSession(string sessionId)
        {
            // A null id returns null, because ConcurrentDictionary does not accept a null key.
            return sessionId != null && _sessions.TryGetValue(sessionId, out var session) ? session : null;
        }

        /// <summary>
        /// Returns null when the session's device can't be bound to it.
        /// </summary>
        public IAcquisitionSession StartSession(AcquisitionSessionInfo acquisitionSessionInfo)
        {
            // Only the user, client name and context are taken from the request; the id is a new
            // GUID and the creation time is in UTC.
            var data = new Types.Acquisition.AcquisitionSession
            {
                SessionId = Guid.NewGuid().ToString(),
                UserId = acquisitionSessionInfo.UserId,
                ClientName = acquisitionSessionInfo.ClientName,
                Context = acquisitionSessionInfo.Context,
                CreatedOn = DateTime.UtcNow
            };
            // The session folder is the media virtual path plus the session id and a trailing
            // slash, so each session gets a folder of its own.
            var imageFolderUrl = _webHostMapper.MapVirtualToAbsoluteUrl($"{_webHostMapper.MediaVirtualPath}{data.SessionId}/");
            var session = new AcquisitionSession(data, imageFolderUrl, _webHostMapper.MapUrlToPhysicalPath(imageFolderUrl));
            // The folder is created before the session is registered, so an image read later
            // always has a place to be stored.
            Directory.CreateDirectory(session.Folder);
            // Registered before binding, because SetDeviceForSession finds the session by its id.
            _sessions[data.SessionId] = session;
            Log.Info($"Started session {data.SessionId} for client {data.ClientName}");

            // If the device lookup yields null, SetDeviceForSession treats that as a release and
            // returns true, so the session is returned without a device.
            if (!string.IsNullOrEmpty(acquisitionSessionInfo.DeviceId)
                && !SetDeviceForSession(data.SessionId, _deviceManager.GetDevice(acquisitionSessionInfo.DeviceId)))
            {
                // A failed binding ends the session again: it is removed, its streams are closed
                // and its empty folder is scheduled for deletion.
                EndSession(data.SessionId);
                return null;
            }

            return session;
        }

        /// <summary>
        /// Takes the client name and context; the owner stays, and the device is set by SetDeviceForSession.
        /// </summary>
        public Types.Acquisition.AcquisitionSession UpdateSession(string sessionId, AcquisitionSessionInfo acquisitionSessionInfo)
        {
            // An unknown id returns null and nothing is changed.
            if (!_sessions.TryGetValue(sessionId, out var session))
            {
                return null;
            }

            // The fields of the shared session data are changed in place, so any holder of Session
            // sees the new values.
            session.Session.ClientName = acquisitionSessionInfo.ClientName;
            session.Session.Context = acquisitionSessionInfo.Context;
            return session.Session;
        }

        /// <summary>
        /// A null device releases the session's device. A device is refused when another client has it in use, here
        /// or as the device reports (IDeviceInUse), or when it fails to initialize; a session of the same client
        /// that holds it gives it up.
        /// </summary>
        public bool SetDeviceForSession(string sessionId, IDevice device)
        {
            lock (_deviceLock)
            {
                if (!_sessions.TryGetValue(sessionId, out var session))
                {
                    return false;
                }

                // Asking again for the device the session already holds succeeds without
                // re-initializing or re-arming it.
                if (device != null && session.Device == device)
                {
                    return true;
                }

                if (device != null)
                {
                    var clientName = session.Session.ClientName;
                    // The device's own claim wins first: an empty ClientName means no claim, and
                    // the same client name passes.
                    if (device is IDeviceInUse inUse && !string.IsNullOrEmpty(inUse.ClientName) && inUse.ClientName != clientName)
                    {
                        Log.Warn($"Device {device.DeviceId} is in use by client {inUse.ClientName}");
                        return false;
                    }

                    // Other sessions are matched by DeviceId rather than by reference, so a second
                    // object for the same physical device is still found.
                    var holder = _sessions.Values.FirstOrDefault(other => other != session && other.Device?.DeviceId == device.DeviceId);
                    if (holder != null)
                    {
                        // Example: client A's session 1 holds the device and A's session 2 asks
                        // for it, so session 1 loses it; if client B asked, B would be refused.
                        if (holder.Session.ClientName != clientName)
                        {
                            Log.Warn($"Device {device.DeviceId} is in use by session {holder.SessionId}");
                            return false;
                        }

                        // The old holder's device is uninitialized and its id cleared, so it
                        // reports no device from now on.
                        ReleaseDevice(holder, true);
                        holder.Session.DeviceId = null;
                    }
                }

                // The session's current device is always released first; with a null device this
                // is the whole release.
                ReleaseDevice(session, true);
                // A failed bind leaves the session without a device and with a null DeviceId, and
                // the call returns false.
                var bound = device != null && BindDevice(session, device);
                session.Session.DeviceId = bound ? device.DeviceId : null;
                return device == null || bound;
            }
        }

        public void EndSession(string sessionId)
        {
            // TryRemove decides which caller ends the session, so concurrent calls release and
            // clean up only once.
            if (sessionId == null || !_sessions.TryRemove(sessionId, out var session))
            {
                return;
            }

            Log.Info($"Ending session {sessionId}");
            lock (_deviceLock)
            {
                // Taken under the device lock so this release cannot interleave with a rebinding
                // in SetDeviceForSession.
                ReleaseDevice(session, true);
            }
            session.CloseSubscriptions();
            // The folder is not deleted at once but after the cleanup delay, so clients can still
            // fetch the images of the ended session.
            ScheduleSessionCleanup(SessionCleanupDelay, sessionId, session.Folder);
        }

        public bool HasAvailableDriveSpace()
        {
            try
            {
                // The media folder's physical path is derived through its absolute URL, in the
                // same way StartSession derives session folders.
                var folder = Path.GetFullPath(_webHostMapper.MapUrlToPhysicalPath(_webHostMapper.MapVirtualToAbsoluteUrl(_webHostMapper.MediaVirtualPath)));
                // The drive with the longest matching root wins, so a volume mounted at D:\media
                // is chosen over D:\ for a folder under D:\media.
                var drive = DriveInfo.GetDrives()
                    .Where(d => folder.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length)
                    .FirstOrDefault();
                // With no matching drive the check passes; otherwise at least 100 MiB, 104,857,600
                // bytes, must be free.
                return drive == null || drive.AvailableFreeSpace >= MinimumFreeDriveSpace;
            }
            catch (Exception e)
            {
                Log.Warn("The free space of the media drive could not be read", e);
                // When the space cannot be read, sessions are still allowed.
                return true;
            }
        }

        public bool ScheduleSessionCleanup(TimeSpan delay, string sessionId, string sessionFolder)
        {
            // Returns false, and schedules nothing, after Dispose or when the folder is missing.
            if (_disposed || string.IsNullOrEmpty(sessionFolder) || !Directory.Exists(sessionFolder))
            {
                return false;
            }

            Log.Debug($"Cleanup of session {sessionId} in {delay}");
            // The continuation also runs when Dispose cancels the delay, so it tests IsCanceled
            // before deleting anything.
            Task.Delay(delay, _cleanupCancellation.Token).ContinueWith(task =>
            {
                if (!task.IsCanceled)
                {
                    CleanupSession(sessionId, sessionFolder);
                }
            });
            return true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _deviceManager.OnDeviceRemoved -= OnDeviceRemoved;
            _cleanupCancellation.Cancel();
            // Keys are copied first so sessions can be removed while looping; their folders stay
            // on disk, because no cleanup is scheduled after _disposed is set.
            foreach (var sessionId in _sessions.Keys.ToList())
            {
                if (_sessions.TryRemove(sessionId, out var session))
                {
                    lock (_deviceLock)
                    {
                        ReleaseDevice(session, true);
                    }
                    session.CloseSubscriptions();
                }
            }
        }

        private void CleanupSession(string sessionId, string sessionFolder)
        {
            // Every subscriber must agree; one that still needs the data (e.g. images not yet stored) keeps it.
            var handlers = OnCanDeleteSessionData?.GetInvocationList().Cast<CanDeleteSessionData>() ?? Enumerable.Empty<CanDeleteSessionData>();
            // Any stops at the first refusal, so subscribers after it are not asked.
            if (handlers.Any(canDelete => !canDelete(sessionId)))
            {
                Log.Info($"The data of session {sessionId} is kept");
                return;
            }

            try
            {
                // Deletes recursively, including the images and previews.
                Directory.Delete(sessionFolder, true);
                Log.Info($"Deleted the data of session {sessionId}");
            }
            catch (Exception e)
            {
                Log.Warn($"The data of session {sessionId} could not be deleted", e);
            }
        }

        private bool BindDevice(AcquisitionSession session, IDevice device)
        {
            try
            {
                // The handler is kept on the session, because detaching needs the same delegate
                // instance.
                session.DeviceStatusHandler = (sender, e) => OnImageStatusChanged(session, e.Status);
                // Attached before Initialize so status changes during initialization already reach
                // the session.
                device.OnImageStatusChanged += session.DeviceStatusHandler;
                // Set before Initialize so that ReleaseDevice can detach the handler if
                // initialization fails or throws.
                session.Device = device;
                // Only an explicit false counts as failure; such a device is released without
                // being uninitialized.
                if (device.Initialize() == false)
                {
                    Log.Warn($"Device {device.DeviceId} failed to initialize");
                    ReleaseDevice(session, false);
                    return false;
                }

                // The binning of the session's acquisition info is applied here, because a device
                // bound later has not received it yet.
                if (session.AcquisitionInfo?.Binning != null)
                {
                    device.TryUpdateSensorBinning(session.AcquisitionInfo.Binning.Value);
                }

                // Arming the device lets it start exposures that trigger the image status events.
                device.ExposureReadiness = true;
                // Pushes the device's current status right away rather than waiting for its next
                // change.
                OnImageStatusChanged(session, device.ImageStatus);
                Log.Info($"Device {device.DeviceId} armed for session {session.SessionId}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Device {device.DeviceId} could not be bound to session {session.SessionId}", e);
                ReleaseDevice(session, false);
                return false;
            }
        }

        /// <summary>
        /// Detaches the session from its device; uninitializing also disarms it.
        /// </summary>
        private void ReleaseDevice(AcquisitionSession session, bool uninitialize)
        {
            // Does nothing for a session without a device, so it is safe to call before every bind
            // and on every end.
            var device = session.Device;
            if (device == null)
            {
                return;
            }

            // Detached first, so a late status event from the device cannot overwrite the Idle
            // state set below.
            device.OnImageStatusChanged -= session.DeviceStatusHandler;
            session.Device = null;
            try
            {
                if (uninitialize)
                {
                    device.Uninitialize();
                }
            }
            catch (Exception e)
            {
                // A failure to uninitialize is logged and the release still completes.
                Log.Warn($"Device {device.DeviceId} failed to uninitialize", e);
            }

            // Subscribers get a final status of not ready and Idle.
            session.Status.Ready = false;
            session.Status.State = AcquisitionStatus.AcquisitionState.Idle;
            session.PushStatus();
        }

        /// <summary>
        /// Runs on the device manager's event; the device is gone, so it is released without being
        /// uninitialized.
        /// </summary>
        private void OnDeviceRemoved(IDevice device)
        {
            lock (_deviceLock)
            {
                foreach (var session in _sessions.Values.Where(s => s.Device == device))
                {
                    // The session keeps the device id, so that binding the device again sets it anew.
                    ReleaseDevice(session, false);
                }
            }
        }

        private void OnImageStatusChanged(AcquisitionSession session, ImageStatus imageStatus)
        {
            // Ready covers the same two statuses that map to the Ready state.
            session.Status.Ready = imageStatus == ImageStatus.Ready || imageStatus == ImageStatus.StartDetection;
            var state = ToAcquisitionState(imageStatus);
            session.Status.State = state;
            session.PushStatus();

            // A finished exposure (ImageAvailable, or the WiFi device's Exposed) is read.
            if (state != AcquisitionStatus.AcquisitionState.Exposed)
            {
                return;
            }

            // The flag is tested and set under a lock on the session, so only one read per session
            // runs at a time and an exposure reported while a read is running is dropped.
            lock (session)
            {
                if (session.IsReadingImage)
                {
                    return;
                }

                session.IsReadingImage = true;
            }
            // Reading runs off the event thread, so the device's status events are not held up by
            // the read.
            Task.Run(() => AcquireImage(session));
        }

        /// <summary>
        /// Each image status maps to exactly one session state; a status not listed here becomes
        /// Error.
        /// </summary>
        private static AcquisitionStatus.AcquisitionState ToAcquisitionState(ImageStatus imageStatus)
        {
            switch (imageStatus)
            {
                case ImageStatus.Initializing:
                case ImageStatus.Clear:
                    return AcquisitionStatus.AcquisitionState.Setup;
                case ImageStatus.OperationReady:
                case ImageStatus.Capturing:
                    return AcquisitionStatus.AcquisitionState.Active;
                case ImageStatus.Ready:
                case ImageStatus.StartDetection:
                    return AcquisitionStatus.AcquisitionState.Ready;
                case ImageStatus.Triggering:
                case ImageStatus.Integrate:
                case ImageStatus.Exposing:
                    return AcquisitionStatus.AcquisitionState.Exposing;
                case ImageStatus.ImageAvailable:
                case ImageStatus.Exposed:
                    return AcquisitionStatus.AcquisitionState.Exposed;
                case ImageStatus.Processing:
                    return AcquisitionStatus.AcquisitionState.Sampling;
                case ImageStatus.ReadImage:
                case ImageStatus.Reading:
                    return AcquisitionStatus.AcquisitionState.Reading;
                case ImageStatus.Read:
                    return AcquisitionStatus.AcquisitionState.Readed;
                case ImageStatus.Ok:
                case ImageStatus.Aborted:
                    return AcquisitionStatus.AcquisitionState.Idle;
                case ImageStatus.NotReady:
                case ImageStatus.LowBattery:
                case ImageStatus.DataNotValid:
                case ImageStatus.Off:
                    return AcquisitionStatus.AcquisitionState.Standby;
                default:
                    return AcquisitionStatus.AcquisitionState.Error;
            }
        }

        private void AcquireImage(AcquisitionSession session)
        {
            try
            {
                // The device is copied to a local because a concurrent release can set
                // session.Device to null during the read.
                var device = session.Device;
                if (device == null)
                {
                    return;
                }

                // Reading is pushed before the read so that subscribers see progress while the
                // device is busy.
                session.Status.State = AcquisitionStatus.AcquisitionState.Reading;
                session.PushStatus();

                var image = ReadAndStoreImage(session, device);
                if (image == null)
                {
                    session.Status.State = AcquisitionStatus.AcquisitionState.Error;
                    session.PushStatus();
                    return;
                }

                // Downloaded is not pushed here; AddImage pushes the status after counting the
                // image.
                session.Status.State = AcquisitionStatus.AcquisitionState.Downloaded;
                session.AddImage(image);
                Log.Info($"Image {image.Id} acquired in session {session.SessionId}");
                // Raised after the image is added, so handlers can already find it with GetImage.
                OnImageAcquired?.Invoke(image, session.SessionId);
            }
            catch (Exception e)
            {
                Log.Error($"Reading the image of session {session.SessionId} failed", e);
                session.Status.State = AcquisitionStatus.AcquisitionState.Error;
                session.PushStatus();
            }
            finally
            {
                // Reset in every case, including early returns and errors, so the next exposure
                // can be read.
                session.IsReadingImage = false;
            }
        }

        /// <summary>
        /// Reads the image from the device and stores it, as {id}.png, and its preview, as {id}.preview.png, in the
        /// session folder. Returns null when the device delivers no image.
        /// </summary>
        private ImageInfo ReadAndStoreImage(AcquisitionSession session, IDevice device)
        {
            // A null result and a result without a bitmap are both treated as no image.
            var result = device.ReadImage();
            var bitmap = result?.ImageBitmapSource;
            if (bitmap == null)
            {
                Log.Error($"Device {device.DeviceId} delivered no image");
                return null;
            }

            var imageId = Guid.NewGuid().ToString();
            var sessionInfo = session.AcquisitionInfo;
            // BytesPerPixel rounds up: 12 bits gives (12 + 7) / 8 = 2 bytes. Pixel size is in
            // millimetres: 96 dpi gives 25.4 / 96, about 0.265 mm.
            var image = new ImageInfo
            {
                Id = imageId,
                ImagePhysicalPath = Path.Combine(session.Folder, imageId + ".png"),
                ImagePreviewPhysicalPath = Path.Combine(session.Folder, imageId + ".preview.png"),
                Width = bitmap.PixelWidth,
                Height = bitmap.PixelHeight,
                BitsPerPixel = bitmap.Format.BitsPerPixel,
                BytesPerPixel = (bitmap.Format.BitsPerPixel + 7) / 8,
                // Millimetres per pixel from the resolution in dots per inch.
                PixelSizeX = 25.4 / bitmap.DpiX,
                PixelSizeY = 25.4 / bitmap.DpiY,
                PixelHash = HashPixels(bitmap),
                DeviceInfo = device.GetDeviceInfo(),
                SensorInfo = result.SensorInfo ?? device.GetSensorInfo(),
                AcquisitionInfo = new AcquisitionInfo
                {
                    Enable = sessionInfo?.Enable ?? false,
                    Rotation = sessionInfo?.Rotation,
                    Binning = result.BinningMode,
                    ApplyLut = sessionInfo?.ApplyLut ?? false,
                    Context = sessionInfo?.Context
                },
                CreatedOn = DateTime.UtcNow
            };

            SavePng(bitmap, image.ImagePhysicalPath);
            // The preview's longer side is at most 512 pixels and it is never enlarged: 2048×1536
            // gives 512 / 2048 = 0.25, so 512×384, while 400×300 gives min(1.0, 1.28) = 1.0 and
            // stays unchanged.
            var scale = Math.Min(1.0, (double)PreviewSize / Math.Max(bitmap.PixelWidth, bitmap.PixelHeight));
            SavePng(new TransformedBitmap(bitmap, new ScaleTransform(scale, scale)), image.ImagePreviewPhysicalPath);
            return image;
        }

        private static HashInfo HashPixels(BitmapSource bitmap)
        {
            // Rows are packed without padding: 1000 pixels at 16 bits give (16000 + 7) / 8 = 2000
            // bytes per row.
            var stride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[stride * bitmap.PixelHeight];
            bitmap.CopyPixels(pixels, stride, 0);
            using (var sha = SHA256.Create())
            {
                // The hash covers the raw pixel rows, not the PNG file, and is written as 64
                // lower-case hex digits.
                return new HashInfo { Alg = "SHA256", Hash = BitConverter.ToString(sha.ComputeHash(pixels)).Replace("-", "").ToLowerInvariant() };
            }
        }

        private static void SavePng(BitmapSource bitmap, string path)
        {
            // FileMode.Create overwrites a file of the same name; the names are new GUIDs.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder { Frames = { BitmapFrame.Create(bitmap) } };
                encoder.Save(stream);
            }
        }
    }
}
