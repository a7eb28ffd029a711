using System.Threading.Tasks;
using SensorPlugin.Tests.Service;
using Xunit;

namespace SensorPlugin.Tests.Synergy
{
    /// <summary>The Synergy USB module in the running service, where no Synergy device is connected.</summary>
    [Collection(ServiceCollection.Name)]
    public class SynergyServiceTests
    {
        private readonly RunningService _service;

        public SynergyServiceTests(RunningService service)
        {
            _service = service;
        }

        [Fact]
        public async Task DiagnosticsHealth_OfAnUnknownDevice_IsUnhealthy()
        {
            Assert.Equal("{\"ErrorCondition\":\"Ok\",\"IsHealthy\":false}",
                await _service.Client().GetStringAsync("api/synergy/unknown-device/diagnosticsHealth"));
        }
    }
}
