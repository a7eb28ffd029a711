using System.IO;
using System.Text;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using Xunit;

namespace SensorPlugin.Tests.Types
{
    public class ClientSubscriptionTests
    {
        [Fact]
        public void WritesEachEventAsOneServerSentEventFrame()
        {
            var stream = new MemoryStream();
            var client = new ClientSubscription<DeviceEventSubscriptionPayload>(stream);

            client.SendEventData(EventType.Heartbeat, "{\"Data\":20000}");
            client.SendEventData(EventType.DeviceData, "{\"Action\":\"added\"}");

            Assert.Equal("event: heartbeat\ndata: {\"Data\":20000}\n\nevent: message\ndata: {\"Action\":\"added\"}\n\n",
                Encoding.UTF8.GetString(stream.ToArray()));
            client.CloseStream();
            Assert.False(stream.CanWrite);
        }
    }
}
