/*
 * Device states whose names equal the state strings documented for status URLs.
 */
namespace Evvovik.Api.AppServices.V6.Types.Device
{
    public enum DeviceState
    {
        available,
        error,
        inProgress,
        rescue,
        unavailable
    }
}
