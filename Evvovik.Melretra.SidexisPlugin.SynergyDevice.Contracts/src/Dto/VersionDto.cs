/*
 * Carries four version strings as plain settable properties; each is null until assigned.
 */
namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    public class VersionDto
    {
        public string Primary { get; set; }

        public string Firmware { get; set; }

        public string Fpga { get; set; }

        public string AppId { get; set; }
    }
}
