/*
 * Input for changing a component's name and serial number; component type is not among its fields.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateHardwareComponentInfo
    {
        public UpdateHardwareComponentInfo()
        {
        }

        public UpdateHardwareComponentInfo(string name, string serialNumber)
        {
            Name = name;
            SerialNumber = serialNumber;
        }

        public string Name { get; set; }

        public string SerialNumber { get; set; }
    }
}
