namespace Evvovik.Api.AppServices.V6.Types.Device
{
    /// <summary>
    /// Notification on device updated.
    /// </summary>
    public class DeviceListUpdatedNotification
    {
    }
}
