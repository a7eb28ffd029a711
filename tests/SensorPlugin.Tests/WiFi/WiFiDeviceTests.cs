/*
 * Integration tests that start a unit process and a service process, point the service at the unit
 * through the PritenorUnits app setting, and call the service's HTTP routes for that unit. xUnit
 * creates one ServiceWithWiFiUnit for the whole test class through IClassFixture, so both
 * processes start once and every test shares the same device and its state, such as written
 * settings and session status. The fixture's constructor blocks until the device list holds
 * exactly one id. Each test then builds its routes from that DeviceId.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SensorPlugin.Tests.Service;
using Xunit;

namespace SensorPlugin.Tests.WiFi
{
    /// <summary>
    /// The service with one unit stand-in, presented by the device service's stand-in (appSetting PritenorUnits).
    /// </summary>
    public sealed class ServiceWithWiFiUnit : IDisposable
    {
        public ServiceWithWiFiUnit()
        {
            Unit = new PritenorUnitProcess();
            Service = new ServiceProcess();
            // The value pairs the serial PAT-0001 with the unit's local address and port, followed
            // by SN-0042. The tests expect PAT-0001 back as the device SerialNumber and SN-0042
            // from sensor-serial.
            Service.SetAppSetting("PritenorUnits", $"PAT-0001=127.0.0.1:{Unit.Port},SN-0042");
            Service.Start();

            // The unit becomes a device with its first announcement.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Polls the device list every 200 ms. SingleOrDefault gives null on an empty list, so
            // the loop keeps waiting, but it throws if two or more devices are listed. The
            // constructor cannot await, so it blocks on .Result instead.
            while ((DeviceId = JArray.Parse(Service.Client().GetStringAsync("api/modules/Pritenor/devices").Result).Values<string>().SingleOrDefault()) == null)
            {
                if (DateTime.UtcNow > deadline)
                    throw new InvalidOperationException("The unit did not appear as a device:\n" + Service.Output);
                Thread.Sleep(200);
            }
        }

        public PritenorUnitProcess Unit { get; }

        public ServiceProcess Service { get; }

        public string DeviceId { get; }

        public void Dispose()
        {
            Service.Dispose();
            Unit.Dispose();
        }
    }

    public class WiFiDeviceTests : IClassFixture<ServiceWithWiFiUnit>
    {
        private readonly ServiceWithWiFiUnit _fixture;
        private readonly HttpClient _client;

        public WiFiDeviceTests(ServiceWithWiFiUnit fixture)
        {
            _fixture = fixture;
            _client = fixture.Service.Client();
        }

        /// <summary>
        /// For example, "firmware-version" becomes api/pritenor/{DeviceId}/firmware-version.
        /// </summary>
        private string Route(string path) => $"api/pritenor/{_fixture.DeviceId}/{path}";

        /// <summary>
        /// These routes answer with a JSON-encoded string, so the body is deserialized to remove
        /// the quotes and escapes. The sensor-diagnostics and get-settings routes carry JSON text
        /// inside that string, so their results are parsed a second time.
        /// </summary>
        private async Task<string> GetString(string path) => JsonConvert.DeserializeObject<string>(await _client.GetStringAsync(Route(path)));

        [Fact]
        public async Task Unit_IsADeviceOfTheModalityApi_WithItsIcon()
        {
            var device = JObject.Parse(await _client.GetStringAsync($"api/pelrelin/modality/v1/devices/{_fixture.DeviceId}"));
            Assert.Equal("PAT-0001", (string)device["SerialNumber"]);
            Assert.True((bool)device["HasSensor"]);
            var icon = await _client.GetAsync((string)device["IconUrl"]);
            Assert.Equal("image/png", icon.Content.Headers.ContentType.MediaType);
            // Compares the first four body bytes with the start of the PNG signature, so the icon
            // must actually begin as PNG data and not only carry the image/png header.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, (await icon.Content.ReadAsByteArrayAsync()).Take(4));
        }

        [Fact]
        public async Task ConnectionTests_TriggerTheUnitsTest_AndReturnItsResultOnOneLine()
        {
            // Each result is one line made of slash-separated field names, "=", and the values in
            // the same order. Of the three routes, only sensor-connection reports prepare_if_test
            // as false.
            const string Payloads = "payloads_all/payloads_complete/payloads_good/make_screenshot/prepare_if_test/pattern_found/crc_checks_ok=";
            Assert.Equal(Payloads + "2/2/2/1/true/true/true", await GetString("interface-connection"));
            Assert.Equal(Payloads + "2/2/2/1/false/true/true", await GetString("sensor-connection"));
            Assert.Equal(Payloads + "2/2/2/1/true/true/true", await GetString("interface-to-sensor-connection"));
        }

        [Fact]
        public async Task SensorDiagnostics_IsTheUnitsStatusAsJson()
        {
            var status = JObject.Parse(await GetString("sensor-diagnostics"));
            Assert.Equal("ImageRead", (string)status["DeviceStatus"]["DeviceState"]);
        }

        [Fact]
        public async Task Versions_AreReadFromTheUnitsPages()
        {
            Assert.Equal("1.0.0", await GetString("firmware-version"));
            Assert.Equal("1.0", await GetString("sensor-version"));
        }

        [Fact]
        public async Task Settings_WrittenByUpdateSettings_ComeBackFromGetSettings()
        {
            var settings = "{\"DeviceFriendlyName\":\"Chair <3>\",\"DevicePowerTimeout\":\"60\",\"SleepTimeout\":\"15\",\"BypassSleepTimeout\":\"1\"}";
            var update = await _client.PostAsync(Route("update-settings"), new StringContent(settings, Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, update.StatusCode);

            // The first category holds a single Setting object, while the second holds an array
            // whose three "#text" values come back in the order they were written.
            var categories = JObject.Parse(await GetString("get-settings"))["ConfigurationSettings"]["Category"];
            Assert.Equal("Chair <3>", (string)categories[0]["Setting"]["#text"]);
            Assert.Equal(new[] { "60", "15", "1" }, categories[1]["Setting"].Select(s => (string)s["#text"]));
        }

        [Fact]
        public async Task SpeedTest_DownloadsTheSampleOnlyBetweenPrepareAndCleanup()
        {
            // These routes are read raw rather than through GetString. Order matters here:
            // run-speedtest succeeds between prepare-speedtest and cleanup-speedtest, and after
            // cleanup the same route returns 500.
            Assert.Equal("OK", await _client.GetStringAsync(Route("prepare-speedtest")));
            Assert.Contains("1048576", await _client.GetStringAsync(Route("run-speedtest")));
            Assert.Equal("OK", await _client.GetStringAsync(Route("cleanup-speedtest")));
            Assert.Equal(HttpStatusCode.InternalServerError, (await _client.GetAsync(Route("run-speedtest"))).StatusCode);
        }

        [Fact]
        public async Task SensorSerial_IsTheOneTheDeviceServiceReports()
        {
            Assert.Equal("SN-0042", await GetString("sensor-serial"));
        }

        [Fact]
        public async Task Session_PairsTheUnitWithThisMachine_UntilItEnds()
        {
            const string Acquisition = "api/pelrelin/modality/v1/acquisition";
            // Doubled braces in the interpolated string are literal JSON braces. The returned
            // SessionId is appended to form the URL used for the status request and the delete.
            var created = await _client.PostAsync(Acquisition, new StringContent($"{{\"DeviceId\":\"{_fixture.DeviceId}\",\"ClientName\":\"ws\"}}", Encoding.UTF8, "application/json"));
            var session = Acquisition + "/" + JObject.Parse(await created.Content.ReadAsStringAsync())["SessionId"];
            Assert.True((bool)JObject.Parse(await _client.GetStringAsync(session + "/status"))["Ready"]);
            // Creating the session moves the device Status to Busy, and deleting it moves it back
            // to Ready. Both are polled because the status changes only after the unit's next
            // announcement.
            await DeviceStatusBecomes("Busy");

            await _client.DeleteAsync(session);
            await DeviceStatusBecomes("Ready");
        }

        /// <summary>The device status follows the unit's announcements, which come once a second.</summary>
        private async Task DeviceStatusBecomes(string status)
        {
            // Reads Status every 200 ms for up to 10 seconds, then asserts on the last value read,
            // so a timeout fails showing the status actually seen.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            string current;
            while ((current = (string)JObject.Parse(await _client.GetStringAsync($"api/pelrelin/modality/v1/devices/{_fixture.DeviceId}"))["Status"]) != status && DateTime.UtcNow < deadline)
            {
                await Task.Delay(200);
            }

            Assert.Equal(status, current);
        }

        [Fact]
        public async Task UnknownDevice_IsNotFound()
        {
            // A device id the service does not know must yield 404, not a server error.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("api/pritenor/unknown-device/firmware-version")).StatusCode);
        }
    }
}
