/*
 * Holds the host name and port of a RabbitMQ server.
 */
namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class RabbitMqServerInfo
    {
        public string HostName { get; set; }
        public int Port { get; set; }
    }
}
