/*
 * Runs the service with a simulated device that is plugged in while a marker file exists. It
 * checks the device through the module, modality, test and diagnostics routes, its removal and
 * return, and the records the service writes to its history database. VelocityService is a
 * collection fixture shared by every test here, so a test that unplugs the device must plug it in
 * again with the same id. WaitForDevices polls the device list, both at start-up and after
 * plugging back in.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using Newtonsoft.Json.Linq;
using SensorPlugin.Tests.Service;
using Xunit;

namespace SensorPlugin.Tests.Velocity
{
    [CollectionDefinition(Name)]
    public class VelocityCollection : ICollectionFixture<VelocityService>
    {
        public const string Name = "Velocity";
    }

    /// <summary>
    /// The service with the simulated Velocity device of the CyUSB stand-in, which is plugged in while the file its
    /// switch names exists.
    /// </summary>
    public sealed class VelocityService : ServiceProcess
    {
        public VelocityService()
        {
            // Folder comes from ServiceProcess, and the environment variable is set before Start
            // so the process it starts can see it.
            PlugFile = Path.Combine(Folder, "velocity.plugged");
            File.WriteAllText(PlugFile, string.Empty);
            EnvironmentVariables["CYUSB_SIMULATED_VELOCITY"] = PlugFile;
            // One second before the start, so history rows written while the service starts are
            // not cut off by the Timestamp filter in
            // FleetHistory_HoldsTheDevice_AndItsSensorEvents.
            StartedAt = DateTime.Now.AddSeconds(-1);
            Start();
            // Single throws if the device did not appear in time, which fails the fixture and with
            // it every test of the collection.
            DeviceId = (string)WaitForDevices(ids => ids.Count == 1).Single();
        }

        public string PlugFile { get; }

        public DateTime StartedAt { get; }

        public string DeviceId { get; }

        /// <summary>
        /// Polls every 100 ms for up to 101 reads, about ten seconds, and returns the last list
        /// even when the condition never held, leaving the caller's assertion to fail.
        /// </summary>
        public JArray WaitForDevices(Func<JArray, bool> condition)
        {
            var client = Client();
            for (var tries = 0; ; tries++)
            {
                var ids = JArray.Parse(client.GetStringAsync("api/modules/Velocity/devices").Result);
                if (condition(ids) || tries == 100)
                    return ids;
                Thread.Sleep(100);
            }
        }
    }

    [Collection(VelocityCollection.Name)]
    public class VelocityTests
    {
        private const string ModalityApi = "api/pelrelin/modality/v1/devices/";
        private readonly VelocityService _service;
        private readonly HttpClient _client;

        public VelocityTests(VelocityService service)
        {
            _service = service;
            _client = service.Client();
        }

        [Fact]
        public async Task ModuleRoutes_DescribeTheDevice_AndItsSensor_AsTheDeviceReportsThem()
        {
            var device = JObject.Parse(await _client.GetStringAsync("api/modules/Velocity/devices/" + _service.DeviceId));
            Assert.Equal("Xios XG Supreme: SIM-SENSOR-01", (string)device["Name"]);
            Assert.Equal("SIM00000001", (string)device["SerialNumber"]);
            Assert.Equal("1.3.7", (string)device["Version"]);
            Assert.True((bool)device["HasSensor"]);

            var sensor = JObject.Parse(await _client.GetStringAsync($"api/modules/Velocity/devices/{_service.DeviceId}/sensor"));
            Assert.Equal("SIM-SENSOR-01", (string)sensor["SerialNumber"]);
            Assert.Equal("Supreme", (string)sensor["Family"]);
            Assert.Equal(600, (int)sensor["Width"]);
            Assert.Equal(800, (int)sensor["Height"]);
        }

        [Fact]
        public async Task DeviceIcon_IsServedFromTheWebFolder_AndAMissingFileIsNotFound()
        {
            var device = JObject.Parse(await _client.GetStringAsync("api/modules/Velocity/devices/" + _service.DeviceId));
            var icon = await _client.GetAsync((string)device["IconUrl"]);
            Assert.Equal(HttpStatusCode.OK, icon.StatusCode);
            Assert.Equal("image/png", icon.Content.Headers.ContentType.MediaType);
            // Every PNG file starts with the byte 0x89 followed by the letters PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await icon.Content.ReadAsByteArrayAsync()).Take(4));
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("web/resources/Velocity/icons/missing.png")).StatusCode);
        }

        [Fact]
        public async Task ModalityApi_ListsTheDevice_AsReady()
        {
            var devices = JArray.Parse(await _client.GetStringAsync(ModalityApi));
            Assert.Equal("Ready", (string)devices.Single(d => (string)d["DeviceId"] == _service.DeviceId)["Status"]);
            Assert.Equal("SIM00000001", (string)JObject.Parse(await _client.GetStringAsync(ModalityApi + _service.DeviceId))["SerialNumber"]);
            Assert.Equal("Xios XG Supreme", (string)JObject.Parse(await _client.GetStringAsync(ModalityApi + _service.DeviceId + "/sensor"))["ModelName"]);
        }

        [Fact]
        public async Task TestUsb_PassesOnTheSimulatedInterface()
        {
            Assert.Equal("true", await _client.GetStringAsync($"api/velocity/{_service.DeviceId}/test-usb"));
        }

        [Fact]
        public async Task TestSensor_PassesOnTheSimulatedSensor_AndLeavesTheDeviceFree()
        {
            Assert.Equal("true", await _client.GetStringAsync($"api/velocity/{_service.DeviceId}/test-sensor"));
            Assert.Equal("Ready", (string)JObject.Parse(await _client.GetStringAsync(ModalityApi + _service.DeviceId))["Status"]);
        }

        [Fact]
        public async Task SynergyDiagnostics_OnTheVelocityDevice_LeaveItFree()
        {
            // GetStringAsync throws on a status other than success, so each route must also answer
            // successfully; the bodies are not checked, only that the device is Ready afterwards.
            foreach (var route in new[] { "sensorPattern", "usbPattern", "diagnosticsHealth" })
                await _client.GetStringAsync($"api/synergy/{_service.DeviceId}/{route}");
            Assert.Equal("Ready", (string)JObject.Parse(await _client.GetStringAsync(ModalityApi + _service.DeviceId))["Status"]);
        }

        [Fact]
        public async Task AnUnknownDevice_IsNotFound_AndNotTested()
        {
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("api/modules/Velocity/devices/unknown")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(ModalityApi + "unknown")).StatusCode);
            // The USB test of an unknown id answers false with a success status, not 404.
            Assert.Equal("false", await _client.GetStringAsync("api/velocity/unknown/test-usb"));
        }

        [Fact]
        public async Task Unplugging_RemovesTheDevice_AndRaisesTheDeviceEvent()
        {
            // Waiting for the first heartbeat shows the subscription is live before the plug file
            // is removed.
            var events = await _client.GetAsync("api/modules/subscribe?heartbeat=1000", HttpCompletionOption.ResponseHeadersRead);
            using (var reader = new StreamReader(await events.Content.ReadAsStreamAsync(), Encoding.UTF8))
            {
                Assert.Equal("event: heartbeat", await reader.ReadLineAsync());
                File.Delete(_service.PlugFile);
                var line = string.Empty;
                // Reads up to 60 lines, passing over heartbeats and other lines, until a data line
                // of a removed event arrives.
                for (var lines = 0; lines < 60 && !line.StartsWith("data: {\"Event\":\"removed\""); lines++)
                    line = await reader.ReadLineAsync();
                Assert.StartsWith("data: {\"Event\":\"removed\"", line);
                Assert.Contains(_service.DeviceId, line);
            }

            Assert.Equal("[]", await _client.GetStringAsync("api/modules/Velocity/devices"));
            Assert.DoesNotContain(_service.DeviceId, await _client.GetStringAsync(ModalityApi));

            // Plugging in again and waiting keeps the shared fixture's device, under the same id,
            // for the tests that run after this one.
            File.WriteAllText(_service.PlugFile, string.Empty);
            Assert.Equal(_service.DeviceId, (string)_service.WaitForDevices(ids => ids.Count == 1).Single());
        }

        [Fact]
        public void FleetHistory_HoldsTheDevice_AndItsSensorEvents()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvovik", "IntraoralSensors", "IntraoralSensorsData.db");
            // A shared, read-only connection lets the file be opened while the running service
            // holds it and writes to it.
            using (var db = new LiteDatabase(new ConnectionString(path) { Connection = ConnectionType.Shared, ReadOnly = true }))
            {
                // Only rows of this device written since the fixture started count, which leaves
                // out entries from earlier runs in the same machine-wide file.
                BsonDocument[] Rows(string collection) => db.GetCollection(collection).Find(Query.EQ("DeviceId", _service.DeviceId))
                    .Where(row => row["Timestamp"].AsDateTime >= _service.StartedAt).ToArray();

                // The sensor is recorded once the device has read its data, a moment after the device is listed.
                for (var tries = 0; Rows("sensor").Length == 0 && tries < 50; tries++)
                    Thread.Sleep(100);

                // Device rows use Added and sensor rows use added, and each check matches the case
                // its rows carry.
                var added = Rows("device").First(row => row["Action"] == "Added");
                Assert.Equal("SIM00000001", added["DeviceInfo"]["SerialNumber"].AsString);
                Assert.Contains(Rows("sensor"), row => row["Action"] == "added" && row["SensorInfo"].IsDocument && row["SensorInfo"]["SerialNumber"] == "SIM-SENSOR-01");
            }
        }
    }
}
