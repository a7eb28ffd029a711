/*
 * Input for changing a hardware set's uid, name and nullable type code; it has no device field.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateHardwareSetInfo
    {
        public UpdateHardwareSetInfo()
        {
        }

        public UpdateHardwareSetInfo(string hardwareSetUId, string name, int? hardwareSetType)
        {
            HardwareSetUId = hardwareSetUId;
            Name = name;
            HardwareSetType = hardwareSetType;
        }

        public string HardwareSetUId { get; set; }

        public string Name { get; set; }

        public int? HardwareSetType { get; set; }
    }
}
