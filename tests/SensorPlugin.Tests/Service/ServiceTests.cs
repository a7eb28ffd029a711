/*
 * Starts the service process and checks it over HTTP: who may call it, the module routes, how the
 * listener treats a POST without a body, the event-stream subscription, and dose settings that
 * must persist across a restart. ServiceCollection binds RunningService to the collection name, so
 * xUnit creates one process and hands it to every test class marked with that name, and those
 * tests see state left by one another. ServiceRestartTests stays outside the collection and starts
 * and stops its own ServiceProcess, because it needs a restart.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SensorPlugin.Tests.Service
{
    /// <summary>
    /// xUnit finds the fixture through this attribute, and the Name constant must match the
    /// Collection attribute on each test class that shares RunningService.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ServiceCollection : ICollectionFixture<RunningService>
    {
        public const string Name = "Service";
    }

    /// <summary>The service as Main runs it, started once for the tests of the collection.</summary>
    public sealed class RunningService : ServiceProcess
    {
        public RunningService()
        {
            // Starting in the constructor means the process runs before the first test of the
            // collection, and xUnit disposes the fixture after the last one.
            Start();
        }
    }

    [Collection(ServiceCollection.Name)]
    public class ServiceTests
    {
        private readonly RunningService _service;

        public ServiceTests(RunningService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Requests_WithoutValidCredentialsOrRole_AreRefused()
        {
            // The first request carries no credentials at all and the second a known user with a
            // wrong password; both must get 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client(null).GetAsync("api/modules")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client("acquisition", "wrong").GetAsync("api/modules")).StatusCode);
            // The acquisition credentials carry no dose role.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client().GetAsync("api/dose/enable")).StatusCode);
        }

        [Fact]
        public async Task Modules_ListTheLoadedModule_WithoutDevicesWhenNoneIsPlugged()
        {
            var client = _service.Client();
            Assert.Contains("\"Velocity\"", await client.GetStringAsync("api/modules"));
            Assert.Equal("true", await client.GetStringAsync("api/modules/Velocity"));
            Assert.Equal("false", await client.GetStringAsync("api/modules/Unknown"));
            Assert.Equal("[]", await client.GetStringAsync("api/modules/Velocity/devices"));
        }

        [Fact]
        public async Task PostWithoutBody_IsRefusedByTheListener_AndTheServiceGoesOn()
        {
            // A raw socket is used because HttpClient would add a Content-Length header, while
            // this request has neither a body nor a length, and the listener answers it with 411
            // in the status line read below.
            using (var tcp = new System.Net.Sockets.TcpClient("localhost", _service.Port))
            using (var stream = tcp.GetStream())
            {
                var request = Encoding.ASCII.GetBytes("POST /api/dose/enable HTTP/1.1\r\nHost: localhost\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                Assert.Contains("411", new StreamReader(stream).ReadLine());
            }

            // The pause lets the refused connection finish, and the next request shows the service
            // still answers.
            await Task.Delay(500);
            Assert.Equal(HttpStatusCode.OK, (await _service.Client().GetAsync("api/modules")).StatusCode);
        }

        [Fact]
        public async Task ModuleSubscription_StreamsHeartbeats_AndRejectsABadInterval()
        {
            var client = _service.Client();
            // An interval of 500 is refused with 400, while 1000 below is accepted.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/modules/subscribe?heartbeat=500")).StatusCode);

            // ResponseHeadersRead makes GetAsync return once the headers arrive, since buffering
            // an event stream that never ends would not return.
            var response = await client.GetAsync("api/modules/subscribe?heartbeat=1000", HttpCompletionOption.ResponseHeadersRead);
            Assert.Equal("text/event-stream", response.Content.Headers.ContentType.MediaType);
            using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), Encoding.UTF8))
            {
                // The first event is an event line followed by a data line whose JSON echoes the
                // requested interval.
                Assert.Equal("event: heartbeat", await reader.ReadLineAsync());
                Assert.Equal("data: {\"Data\":1000}", await reader.ReadLineAsync());
            }
        }
    }

    public class ServiceRestartTests
    {
        [Fact]
        public async Task DoseSettings_AreWrittenToTheExeConfig_AndSurviveARestart()
        {
            using (var service = new ServiceProcess())
            {
                service.Start();
                // Other credentials are needed here because the default client is refused on the
                // dose routes, as the first test shows.
                var client = service.Client("configuration", "local-configuration-key");
                await client.PostAsync("api/dose/enable", new StringContent("true", Encoding.UTF8, "application/json"));
                await client.PostAsync("api/dose/collimator", new StringContent("true", Encoding.UTF8, "application/json"));
                // The POST responses are not checked; only the reads after the second Start show
                // the values were written to disk and read back.
                service.Stop();
                Assert.Contains("Web Service Stopping", service.Output);

                service.Start();
                Assert.Equal("true", await client.GetStringAsync("api/dose/enable"));
                Assert.Equal("true", await client.GetStringAsync("api/dose/collimator"));
            }
        }
    }
}
