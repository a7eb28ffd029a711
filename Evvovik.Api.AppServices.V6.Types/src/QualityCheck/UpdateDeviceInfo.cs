/*
 * Input for changing a device; the uid and type are get-only and fixed by the only constructor,
 * while Name and Location stay settable.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class UpdateDeviceInfo
    {
        public UpdateDeviceInfo(string deviceUid, string deviceType, string name, string location)
        {
            DeviceUid = deviceUid;
            DeviceType = deviceType;
            Name = name;
            Location = location;
        }

        public string DeviceUid { get; }

        public string DeviceType { get; }

        public string Name { get; set; }

        public string Location { get; set; }
    }
}
