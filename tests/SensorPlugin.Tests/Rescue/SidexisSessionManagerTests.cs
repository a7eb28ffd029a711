/*
 * Drives the session manager in process over folders laid out in its media folder the way sessions
 * leave them: a session info file, one info file per image, a viewset file and an image file. The
 * constructor wires a mapper, a registrar and an acquisition manager, and lays out one session
 * with an unstored image. xUnit builds a new instance for each test, so each test gets fresh
 * GUID-named folders, and Dispose removes what remains. The registrar is shared with the device
 * manager, so the rescue state the session manager sets can be read from it. The tests check which
 * sessions count as abandoned, the info, viewset and archive they yield, and that only removal
 * lets scheduled cleanup delete the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;
using SensorPlugin.Tests.Service;
using Xunit;

namespace SensorPlugin.Tests.Rescue
{
    /// <summary>
    /// The session manager of the service, in process, over sessions left in its media folder as SidexisSession
    /// writes them. (The rescue routes can't run under Mono: RescueController takes the WPF-bound ISidexisApiHelper.)
    /// </summary>
    public class SidexisSessionManagerTests : IDisposable
    {
        private readonly WebHostMapper _mapper;
        private readonly DeviceRegistrar _registrar;
        private readonly AcquisitionManager _acquisitionManager;
        private readonly string _leftId = Guid.NewGuid().ToString();
        private readonly string _viewsetId = Guid.NewGuid().ToString();
        private readonly string _left;

        public SidexisSessionManagerTests()
        {
            var listener = new HttpListener();
            // The prefix fixes the local URL that the mapper maps virtual and physical paths
            // against.
            listener.Prefixes.Add("http://localhost:43899/");
            _mapper = new WebHostMapper(listener);
            var apiFactory = new SidexisApiFactory(new SettingsManager());
            // No asset provider: the registration request fails and is logged, the state is kept.
            _registrar = new DeviceRegistrar(apiFactory, _mapper, null);
            // The device manager gets the same registrar, so DeviceState reflects what the session
            // manager sets.
            _acquisitionManager = new AcquisitionManager(new DeviceManager(_registrar), _mapper);

            // One image stored and placed in the viewset, one not stored.
            _left = LaySession(_leftId, new SidexisImageInfo { ImageId = "a", MediaGuid = Guid.NewGuid().ToString(), IsStored = true, AssociatedViewsetGuid = _viewsetId },
                new SidexisImageInfo { ImageId = "b" });
            // A 2 by 1 viewset; only its Guid is checked, in the viewset test.
            new ViewsetInstance { Guid = _viewsetId, Width = 2, Height = 1 }.SaveToFile(Path.Combine(_left, "ViewsetInstance.json"));
            File.WriteAllBytes(Path.Combine(_left, "b.png"), new byte[] { 1, 2, 3 });
        }

        /// <summary>
        /// Goes from the media virtual path to an absolute URL and then to the physical folder
        /// under it.
        /// </summary>
        private string MediaFolder => _mapper.MapUrlToPhysicalPath(_mapper.MapVirtualToAbsoluteUrl(_mapper.MediaVirtualPath));

        /// <summary>
        /// Each call builds a new manager over the same folders, acquisition manager and registrar.
        /// </summary>
        private SidexisSessionManager CreateManager() =>
            new SidexisSessionManager(_acquisitionManager, new SidexisApiFactory(new SettingsManager()), _mapper, new SettingsManager(), _registrar, new SingleImageViewsetFactory());

        private string LaySession(string sessionId, params SidexisImageInfo[] images)
        {
            // File names follow the pattern the manager reads: SidexisSessionInfo.json, and
            // SidexisImageInfo.{ImageId}.json for each image.
            var folder = Path.Combine(MediaFolder, sessionId);
            Directory.CreateDirectory(folder);
            new SidexisSessionInfo { SessionId = sessionId, PatientId = "patient-1", OrderId = "order-1", ViewsetId = _viewsetId, ClientName = "client" }
                .SaveToFile(Path.Combine(folder, "SidexisSessionInfo.json"));
            foreach (var image in images)
                image.SaveToFile(Path.Combine(folder, $"SidexisImageInfo.{image.ImageId}.json"));
            return folder;
        }

        [Fact]
        public void SessionsLeftWithUnsavedImages_AreAbandoned_AndPutTheDeviceInRescue()
        {
            var completeId = Guid.NewGuid().ToString();
            // Its only image is stored, so this session must not be treated as abandoned.
            LaySession(completeId, new SidexisImageInfo { ImageId = "c", IsStored = true, AssociatedViewsetGuid = _viewsetId });
            try
            {
                var manager = CreateManager();

                Assert.Contains(_leftId, manager.GetAbandonedSessions().Select(s => s.SessionId));
                Assert.Equal(_left, manager.GetAbandonedSession(_leftId).SessionPath);
                Assert.Null(manager.GetAbandonedSession(completeId));
                Assert.Null(manager.GetAbandonedSession("unknown"));
                // An abandoned session found in the media folder puts the shared registrar into
                // the rescue state.
                Assert.Equal(DeviceState.rescue, _registrar.DeviceState);
            }
            finally
            {
                // Dispose deletes only the constructor's session, so this one is removed here.
                Directory.Delete(Path.Combine(MediaFolder, completeId), true);
            }
        }

        [Fact]
        public void AbandonedSession_InfoAndViewset_AreReadFromItsFiles()
        {
            var manager = CreateManager();
            var rescueInfo = manager.GetAbandonedSession(_leftId);
            // IsResending set on the rescue info comes back as IsStoring in the session info.
            rescueInfo.IsResending = true;

            var info = manager.GetAbandonedSessionInfo(rescueInfo);
            // TotalImages 2 counts both image info files; TotalStored 1 counts only image "a".
            Assert.Equal(("patient-1", "order-1", 2, 1, true), (info.PatientId, info.OrderId, info.TotalImages, info.TotalStored, info.IsStoring));
            Assert.Equal(_viewsetId, manager.GetAbandonedViewset(rescueInfo).Guid);
        }

        [Fact]
        public async Task Export_ZipsTheFilesOfTheSession()
        {
            var manager = CreateManager();
            var zipFile = await manager.CreateAbandonedImageArchive(manager.GetAbandonedSession(_leftId));
            try
            {
                // The entry names equal the bare file names, so the archive is flat and holds
                // every file of the folder.
                using (var archive = ZipFile.OpenRead(zipFile))
                    Assert.Equal(Directory.GetFiles(_left).Select(Path.GetFileName).OrderBy(n => n),
                        archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
            finally
            {
                // The archive is deleted whatever the assertion's outcome.
                File.Delete(zipFile);
            }
        }

        [Fact]
        public void Removal_AsTheControllerDoesIt_LetsTheCleanupDeleteTheFolder()
        {
            var manager = CreateManager();

            // While abandoned, the session's data is kept.
            Assert.True(_acquisitionManager.ScheduleSessionCleanup(TimeSpan.Zero, _leftId, _left));
            Thread.Sleep(1000);
            Assert.True(Directory.Exists(_left));

            // Removal returns the rescue info it dropped, with the folder's path.
            Assert.Equal(_left, manager.RemoveAbandonedSession(_leftId).SessionPath);
            Assert.DoesNotContain(_leftId, manager.GetAbandonedSessions().Select(s => s.SessionId));
            Assert.True(_acquisitionManager.ScheduleSessionCleanup(TimeSpan.Zero, _leftId, _left));
            // Polls every 100 ms, for at most 50 × 100 ms = 5 s, until cleanup has deleted the
            // folder.
            for (var i = 0; i < 50 && Directory.Exists(_left); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists(_left));
        }

        public void Dispose()
        {
            // The acquisition manager is disposed before the folder is deleted, in case the folder
            // was not cleaned up.
            _acquisitionManager.Dispose();
            if (Directory.Exists(_left))
                Directory.Delete(_left, true);
        }
    }
}
