/*
 * Holds a telemetry on/off switch with a fingerprint string and a service discovery endpoint
 * address.
 */
namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class TelemetryConfiguration
    {
        public string GlobalFingerprint { get; set; }
        public bool IsEnabled { get; set; }
        public string ServiceDiscoveryEndpointAddress { get; set; }
    }
}
