/*
 * Exposes two authenticated HTTP GET diagnostics, a sensor test and a USB interface test, for a
 * device looked up by id through the injected device manager. Both actions follow the same
 * pattern: they run only when the device exists and is Ready, hold it Busy for the duration of the
 * test, and set it back to Ready in a finally block. Any other case returns false.
 */
using System.Web.Http;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Velocity.Contracts;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice
{
    [RoutePrefix("api/velocity")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "s4sp.devices")]
    public class VelocityController : ApiController
    {
        private readonly IDeviceManager _deviceManager;

        public VelocityController(IDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }

        [HttpGet]
        [Route("{deviceId}/test-sensor")]
        public bool TestSensor(string deviceId)
        {
            bool result = false;
            var device = _deviceManager.GetDevice(deviceId);
            // A missing device or one in any state other than Ready skips the test entirely, so
            // the result stays false.
            if (device != null && device.DeviceStatus == DeviceStatus.Ready)
            {
                // While the status is Busy, a request arriving for the same device fails the Ready
                // check above and returns false.
                device.DeviceStatus = DeviceStatus.Busy;
                try
                {
                    // A device that does not implement the diagnostics interface still goes Busy
                    // and back to Ready, and the action returns false.
                    if (device is IVelocityDiagnostics velocityTester)
                    {
                        result = velocityTester.TestSensor();
                    }
                }
                finally
                {
                    // Runs even if the test throws, so an exception leaves the device Ready rather
                    // than stuck Busy.
                    device.DeviceStatus = DeviceStatus.Ready;
                }
            }

            return result;
        }

        [HttpGet]
        [Route("{deviceId}/test-usb")]
        public bool TestUsbInterface(string deviceId)
        {
            bool result = false;
            var device = _deviceManager.GetDevice(deviceId);
            if (device != null && device.DeviceStatus == DeviceStatus.Ready)
            {
                device.DeviceStatus = DeviceStatus.Busy;
                try
                {
                    if (device is IVelocityDiagnostics velocityTester)
                    {
                        result = velocityTester.TestUsbInterface();
                    }
                }
                finally
                {
                    device.DeviceStatus = DeviceStatus.Ready;
                }
            }

            return result;
        }
    }
}
