/*
 * Exercises the Modality API v1 routes of a running service over HTTP: session create, read,
 * update and delete, session status and its event stream, info validation, image lists, and the
 * device routes. The first class shares one service without a device through its collection
 * fixture, and the second class shares a service with a simulated device. Each test creates its
 * own session with a POST and then addresses it through the relative path built from the returned
 * SessionId. Json and Post build UTF-8 "application/json" bodies. TaskTimeout bounds a read on a
 * stream that should end, so a stream that stays open fails the test instead of hanging it.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SensorPlugin.Tests.Service;
using SensorPlugin.Tests.Velocity;
using Xunit;

namespace SensorPlugin.Tests.ModalityApi
{
    /// <summary>The Modality API v1 through the running service, without a device plugged in.</summary>
    [Collection(ServiceCollection.Name)]
    public class ModalityApiTests
    {
        /// <summary>
        /// There is no leading slash, so the path resolves under the client's BaseAddress.
        /// </summary>
        private const string Api = "api/pelrelin/modality/v1";
        private readonly RunningService _service;

        public ModalityApiTests(RunningService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Service_AnswersVersion1Only()
        {
            var client = _service.Client();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(Api)).StatusCode);
            // Only v1 is mounted, so the same route under v2 answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/pelrelin/modality/v2")).StatusCode);
        }

        [Fact]
        public async Task Sessions_AreCreatedListedUpdatedAndDeleted()
        {
            var client = _service.Client();
            // A DeviceId the service does not know is refused with 404, and no session is created.
            Assert.Equal(HttpStatusCode.NotFound, (await Post(client, Api + "/acquisition", "{\"DeviceId\":\"unknown\",\"ClientName\":\"ws\"}")).StatusCode);

            // Leaving out DeviceId still creates a session and returns 201 Created.
            var created = await Post(client, Api + "/acquisition", "{\"ClientName\":\"ws\",\"Context\":\"c1\"}");
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var sessionId = (string)JObject.Parse(await created.Content.ReadAsStringAsync())["SessionId"];
            var session = $"{Api}/acquisition/{sessionId}";
            // The Location header's absolute path starts with "/", so it is trimmed before it is
            // compared with the relative path.
            Assert.Equal(session, created.Headers.Location.AbsolutePath.TrimStart('/'));
            Assert.Contains(sessionId, await client.GetStringAsync(Api + "/acquisition"));
            Assert.Equal("ws", (string)JObject.Parse(await client.GetStringAsync(session))["ClientName"]);

            // The PUT answers with the updated session, so the new Context can be read from its
            // body.
            var updated = await client.PutAsync(session, Json("{\"ClientName\":\"ws2\",\"Context\":\"c2\"}"));
            Assert.Equal("c2", (string)JObject.Parse(await updated.Content.ReadAsStringAsync())["Context"]);
            // An unknown DeviceId is refused with 404 even on an existing session.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsync(session, Json("{\"DeviceId\":\"unknown\"}"))).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync(session)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(session)).StatusCode);
            // Deleting a session a second time answers 404, not 200.
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync(session)).StatusCode);
        }

        [Fact]
        public async Task Status_IsIdleWithoutDevice_AndItsStreamEndsWithTheSession()
        {
            var client = _service.Client();
            var session = await CreateSession(client);
            var status = JObject.Parse(await client.GetStringAsync(session + "/status"));
            Assert.Equal("Idle", (string)status["State"]);
            Assert.Equal(0, (int)status["TotalImages"]);
            // A 100 ms heartbeat is refused with 400, while 5000 ms is accepted below, so the
            // accepted minimum lies between the two.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync(session + "/status/subscribe?heartbeat=100")).StatusCode);

            // ResponseHeadersRead makes GetAsync return once the headers arrive; buffering the
            // whole body would never finish on a stream that stays open.
            var response = await client.GetAsync(session + "/status/subscribe?heartbeat=5000", HttpCompletionOption.ResponseHeadersRead);
            using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), Encoding.UTF8))
            {
                // Each event is framed as an "event:" line, a "data:" line with a JSON payload,
                // and a blank line that ends it.
                Assert.Equal("event: heartbeat", await reader.ReadLineAsync());
                Assert.Equal("data: {\"Interval\":5000}", await reader.ReadLineAsync());
                Assert.Equal("", await reader.ReadLineAsync());
                await client.DeleteAsync(session);
                // Deleting the session ends the stream, so ReadLineAsync returns null; WithTimeout
                // fails the test after 10 s if that does not happen.
                Assert.Null(await reader.ReadLineAsync().WithTimeout());
            }
        }

        [Fact]
        public async Task Info_IsStoredAndChecked()
        {
            var client = _service.Client();
            var session = await CreateSession(client);
            // A session without info answers with the JSON literal null.
            Assert.Equal("null", await client.GetStringAsync(session + "/info"));

            const string info = "{\"Enable\":true,\"Rotation\":90,\"Binning\":\"Super\",\"ApplyLut\":true,\"Context\":\"x\"}";
            // The PUT echoes the stored info exactly as sent, property order included.
            Assert.Equal(info, await (await client.PutAsync(session + "/info", Json(info))).Content.ReadAsStringAsync());
            // Rotation 45 is refused, while 90 above is accepted.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync(session + "/info", Json("{\"Rotation\":45}"))).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsync(session + "/info", Json(""))).StatusCode);
            // Neither refused PUT changed the info stored before them.
            Assert.Equal(info, await client.GetStringAsync(session + "/info"));
        }

        [Fact]
        public async Task Images_AreNoneUntilADeviceDelivers()
        {
            var client = _service.Client();
            var session = await CreateSession(client);
            // A session with no images lists an empty JSON array.
            Assert.Equal("[]", await client.GetStringAsync(session + "/images"));
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(session + "/images/unknown")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(session + "/images/unknown/media")).StatusCode);
            // An unknown session makes even its image list answer 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(Api + "/acquisition/unknown/images")).StatusCode);
        }

        private static async Task<string> CreateSession(HttpClient client)
        {
            var created = await Post(client, Api + "/acquisition", "{\"ClientName\":\"ws\"}");
            // Returns the session's relative path,
            // api/pelrelin/modality/v1/acquisition/{SessionId}, taken from the creation response
            // body.
            return $"{Api}/acquisition/{JObject.Parse(await created.Content.ReadAsStringAsync())["SessionId"]}";
        }

        private static Task<HttpResponseMessage> Post(HttpClient client, string url, string json) => client.PostAsync(url, Json(json));

        private static StringContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");
    }

    /// <summary>The Modality API v1's device routes through the service with the simulated Velocity device.</summary>
    [Collection(VelocityCollection.Name)]
    public class ModalityApiDeviceTests
    {
        private const string Api = "api/pelrelin/modality/v1";
        private readonly VelocityService _service;

        public ModalityApiDeviceTests(VelocityService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Devices_AreListed_AnUnknownDeviceIsNotFound_AndEventsStreamHeartbeats()
        {
            var client = _service.Client();
            // The simulated device must appear in the list under the service's DeviceId.
            Assert.Contains(JArray.Parse(await client.GetStringAsync(Api + "/devices")), device => (string)device["DeviceId"] == _service.DeviceId);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(Api + "/devices/unknown")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(Api + "/devices/unknown/sensor")).StatusCode);

            var response = await client.GetAsync(Api + "/devices/subscribe?heartbeat=1000", HttpCompletionOption.ResponseHeadersRead);
            using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), Encoding.UTF8))
            {
                Assert.Equal("event: heartbeat", await reader.ReadLineAsync());
                // The device stream names its interval field HeartbeatInterval, whereas the status
                // stream names it Interval.
                Assert.Equal("data: {\"HeartbeatInterval\":1000}", await reader.ReadLineAsync());
            }
        }
    }

    internal static class TaskTimeout
    {
        public static async Task<T> WithTimeout<T>(this Task<T> task)
        {
            // WhenAny returns whichever task finishes first; if the 10000 ms delay wins,
            // Assert.Same fails. Otherwise awaiting the task gives its result or rethrows its
            // exception.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }
    }
}
