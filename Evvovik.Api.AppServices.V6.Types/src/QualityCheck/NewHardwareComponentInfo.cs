/*
 * Input for creating a hardware component by name, serial number and type; unlike
 * HardwareComponentInfo, it has no Guid, flags or hardware set links.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class NewHardwareComponentInfo
    {
        public NewHardwareComponentInfo()
        {
        }

        public NewHardwareComponentInfo(string name, string serialNumber, string componentType)
        {
            Name = name;
            SerialNumber = serialNumber;
            ComponentType = componentType;
        }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string ComponentType { get; set; }
    }
}
