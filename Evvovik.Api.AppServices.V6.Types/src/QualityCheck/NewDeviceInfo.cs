/*
 * Input for registering a device by uid, type, name and location; the parameterless constructor
 * and the setters let it be filled field by field.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class NewDeviceInfo
    {
        public NewDeviceInfo()
        {
        }

        public NewDeviceInfo(string deviceUid, string deviceType, string name, string location)
        {
            DeviceUid = deviceUid;
            DeviceType = deviceType;
            Name = name;
            Location = location;
        }

        public string DeviceUid { get; set; }

        public string DeviceType { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }
    }
}
