/*
 * Holds nine version strings for a sensor as plain settable properties, with no parsing or
 * validation; each stays null until a caller assigns it.
 */
namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    public class SensorVersionDto
    {
        public string Primary { get; set; }

        public string Hardware { get; set; }

        public string Cpld { get; set; }

        public string Startup { get; set; }

        public string Operational { get; set; }

        public string SensorProtocol { get; set; }

        public string Upgrade { get; set; }

        public string Configuration { get; set; }

        public string CoreProtocol { get; set; }
    };
}
