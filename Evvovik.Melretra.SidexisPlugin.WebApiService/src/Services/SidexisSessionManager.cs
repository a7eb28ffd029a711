/*
 * Keeps the active Sidexis sessions by acquisition session id, and the abandoned ones by session id. A session's
 * state files (SidexisSessionInfo.json, SidexisImageInfo.{imageId}.json, ViewsetInstance.json) and its images
 * ({imageId}.png) lie in its folder under the media path of the web host. A folder left by an earlier run whose images
 * are not all stored and placed in a viewset is an abandoned session; so is an active session whose data the
 * acquisition manager wants to delete while images are still unsaved: its deletion is refused. While abandoned
 * sessions exist the device is registered in the rescue state; the rescue routes and the sessions leave it.
 * Resending stores the images through a SidexisSession, whose store step passes a WPF BitmapSource to Sidexis.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRecovery;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    public class SidexisSessionManager : ISidexisSessionManager
    {
        private const string SessionInfoFile = "SidexisSessionInfo.json";
        private const string ViewsetFile = "ViewsetInstance.json";
        private const string ImageInfoFiles = "SidexisImageInfo.*.json";

        private static readonly ILog Log = LogManager.GetLogger(typeof(SidexisSessionManager));

        private readonly IAcquisitionManager _acquisitionManager;
        private readonly ISidexisApiFactory _sidexisApiFactory;
        private readonly IWebHostMapper _webHostMapper;
        private readonly ISettingsManager _settingsManager;
        private readonly IDeviceRegistrar _deviceRegistrar;
        private readonly ISingleImageViewsetFactory _singleImageViewsetFactory;
        private readonly ConcurrentDictionary<string, SidexisSession> _sessions = new ConcurrentDictionary<string, SidexisSession>();
        private readonly ConcurrentDictionary<string, RescueSessionInfo> _abandonedSessions = new ConcurrentDictionary<string, RescueSessionInfo>();

        public SidexisSessionManager(IAcquisitionManager acquisitionManager
            , ISidexisApiFactory sidexisApiFactory
            , IWebHostMapper webHostMapper
            , ISettingsManager settingsManager
            , IDeviceRegistrar deviceRegistrar
            , ISingleImageViewsetFactory singleImageViewsetFactory)
        {
            _acquisitionManager = acquisitionManager;
            _sidexisApiFactory = sidexisApiFactory;
            _webHostMapper = webHostMapper;
            _settingsManager = settingsManager;
            _deviceRegistrar = deviceRegistrar;
            _singleImageViewsetFactory = singleImageViewsetFactory;
            _acquisitionManager.OnCanDeleteSessionData += CanDeleteSessionData;
            FindAbandonedSessions();
        }

        private string MediaFolder => _webHostMapper.MapUrlToPhysicalPath(_webHostMapper.MapVirtualToAbsoluteUrl(_webHostMapper.MediaVirtualPath));

        public ISidexisSession CreateSession(string acqSessionId, SidexisSessionInfo session)
        {
            var sidexisSession = new SidexisSession(_acquisitionManager, _sidexisApiFactory, _webHostMapper, _settingsManager,
                _deviceRegistrar, this, _singleImageViewsetFactory) { SessionInfo = session };
            _sessions[acqSessionId] = sidexisSession;
            return sidexisSession;
        }

        public ISidexisSession GetSession(string acqSessionId)
        {
            return acqSessionId != null && _sessions.TryGetValue(acqSessionId, out var session) ? session : null;
        }

        public IEnumerable<ISidexisSession> GetActiveSessions()
        {
            return _sessions.Values.ToList();
        }

        public ISidexisSession UpdateSession(string acqSessionId, SidexisSessionInfo session)
        {
            if (acqSessionId == null || !_sessions.TryGetValue(acqSessionId, out var sidexisSession))
            {
                return null;
            }
            sidexisSession.SessionInfo = session;
            return sidexisSession;
        }

        public bool DeleteSession(string acqSessionId)
        {
            return acqSessionId != null && _sessions.TryRemove(acqSessionId, out _);
        }

        /// <summary>
        /// The first abandoned session puts the device in the rescue state.
        /// </summary>
        public bool AddAbandonedSession(RescueSessionInfo rescueSessionInfo)
        {
            if (rescueSessionInfo?.SessionId == null || !_abandonedSessions.TryAdd(rescueSessionInfo.SessionId, rescueSessionInfo))
            {
                return false;
            }
            Log.Warn($"Session {rescueSessionInfo.SessionId} in {rescueSessionInfo.SessionPath} is abandoned with unsaved data");
            if (_deviceRegistrar.DeviceState != DeviceState.rescue)
            {
                _deviceRegistrar.RegisterOrUpdateDevice(DeviceState.rescue);
            }
            return true;
        }

        public IEnumerable<RescueSessionInfo> GetAbandonedSessions()
        {
            return _abandonedSessions.Values.ToList();
        }

        public RescueSessionInfo GetAbandonedSession(string sessionId)
        {
            return sessionId != null && _abandonedSessions.TryGetValue(sessionId, out var rescueInfo) ? rescueInfo : null;
        }

        public RescueSessionInfo RemoveAbandonedSession(string sessionId)
        {
            return sessionId != null && _abandonedSessions.TryRemove(sessionId, out var rescueInfo) ? rescueInfo : null;
        }

        /// <summary>
        /// The counters are taken from the image files as SidexisSession counts them; a resend shows as storing.
        /// Null when the session file can't be read.
        /// </summary>
        public SidexisSessionInfo GetAbandonedSessionInfo(RescueSessionInfo rescueInfo)
        {
            var info = Load<SidexisSessionInfo>(Path.Combine(rescueInfo.SessionPath, SessionInfoFile));
            if (info != null)
            {
                var images = LoadImages(rescueInfo.SessionPath);
                info.TotalImages = images.Count;
                info.TotalStored = images.Count(image => image.IsStored && !string.IsNullOrEmpty(image.AssociatedViewsetGuid));
                info.IsStoring = rescueInfo.IsResending;
            }
            return info;
        }

        public ViewsetInstance GetAbandonedViewset(RescueSessionInfo rescueInfo)
        {
            return Load<ViewsetInstance>(Path.Combine(rescueInfo.SessionPath, ViewsetFile));
        }

        /// <summary>
        /// The images not yet stored are copied into a new acquisition session and stored to Sidexis through a
        /// SidexisSession for the abandoned session's patient and order; each image stored is written back to the
        /// abandoned session's folder, so that a second resend skips it. The new sessions end afterwards.
        /// </summary>
        public async Task<SidexisSessionInfo> ResendAbandonedImages(RescueSessionInfo rescueInfo)
        {
            var info = GetAbandonedSessionInfo(rescueInfo);
            if (info == null)
            {
                return null;
            }
            var acquisitionSession = _acquisitionManager.StartSession(new AcquisitionSessionInfo { ClientName = info.ClientName });
            var folder = _webHostMapper.MapUrlToPhysicalPath(acquisitionSession.ImageFolderUrl);
            try
            {
                info.SessionId = acquisitionSession.SessionId;
                var session = CreateSession(acquisitionSession.SessionId, info);
                foreach (var image in LoadImages(rescueInfo.SessionPath).Where(image => !image.IsStored))
                {
                    Log.Info($"Resending image {image.ImageId} of session {rescueInfo.SessionId}");
                    var fileName = Path.Combine(folder, $"{image.ImageId}.png");
                    File.Copy(Path.Combine(rescueInfo.SessionPath, $"{image.ImageId}.png"), fileName, true);
                    (acquisitionSession as IAcquisitionSessionImageProvider)?.AddImage(new ImageInfo
                    {
                        Id = image.ImageId,
                        ImagePhysicalPath = fileName,
                        ImagePreviewPhysicalPath = fileName,
                        // The acquisition's exposure data is not kept on disk; Sidexis needs one all the same.
                        ExposureInfo = new ExposureQuality(),
                        CreatedOn = DateTime.UtcNow
                    });
                    session.CreateImage(new SidexisImageCreateInfo { ImageId = image.ImageId, AnatomicRegions = image.AnatomicRegions, FilterInfo = image.FilterInfo });
                    var stored = await session.StoreImage(image.ImageId, new SidexisImageUpdateInfo { Rotation = image.Rotation, AnatomicRegions = image.AnatomicRegions });
                    if (stored?.IsStored == true)
                    {
                        stored.SaveToFile(Path.Combine(rescueInfo.SessionPath, $"SidexisImageInfo.{image.ImageId}.json"));
                    }
                }
                return session.SessionInfo;
            }
            finally
            {
                DeleteSession(acquisitionSession.SessionId);
                _acquisitionManager.EndSession(acquisitionSession.SessionId);
            }
        }

        /// <summary>
        /// A zip of every file in the session folder, in the temp folder; null when the folder is gone.
        /// </summary>
        public Task<string> CreateAbandonedImageArchive(RescueSessionInfo rescueInfo)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(rescueInfo.SessionPath))
                {
                    return null;
                }
                var zipFile = Path.Combine(Path.GetTempPath(), $"{rescueInfo.SessionId}.{Guid.NewGuid():N}.zip");
                using (var archive = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(rescueInfo.SessionPath))
                    {
                        using (var entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                        using (var source = File.OpenRead(file))
                        {
                            source.CopyTo(entry);
                        }
                    }
                }
                return zipFile;
            });
        }

        /// <summary>
        /// An abandoned session's data stays until it is removed from the abandoned sessions; an active session
        /// with images not yet stored becomes abandoned and keeps its data.
        /// </summary>
        private bool CanDeleteSessionData(string sessionId)
        {
            if (_abandonedSessions.ContainsKey(sessionId))
            {
                return false;
            }
            if (!_sessions.TryGetValue(sessionId, out var session) || session.AreImagesStored())
            {
                return true;
            }
            AddAbandonedSession(new RescueSessionInfo { SessionId = sessionId, SessionPath = Path.Combine(MediaFolder, sessionId) });
            return false;
        }

        private void FindAbandonedSessions()
        {
            var mediaFolder = MediaFolder;
            if (!Directory.Exists(mediaFolder))
            {
                return;
            }
            foreach (var folder in Directory.GetDirectories(mediaFolder).Where(folder => File.Exists(Path.Combine(folder, SessionInfoFile))))
            {
                if (LoadImages(folder).Any(image => !image.IsStored || string.IsNullOrEmpty(image.AssociatedViewsetGuid)))
                {
                    AddAbandonedSession(new RescueSessionInfo { SessionId = Path.GetFileName(folder), SessionPath = folder });
                }
            }
        }

        private static List<SidexisImageInfo> LoadImages(string folder)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, ImageInfoFiles).Select(Load<SidexisImageInfo>).Where(image => image != null).ToList()
                : new List<SidexisImageInfo>();
        }

        private static T Load<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception e)
            {
                Log.Warn($"{path} could not be read", e);
                return null;
            }
        }
    }
}
