/*
 * Exposes three diagnostics of a device through HTTP GET under api/synergy, behind API-key basic
 * authentication and a role check. Each action looks the device up in the device manager and runs
 * its test only when the device is Ready and implements IDiagnostics. The device is marked Busy
 * while the test runs and set back to Ready afterwards. A device that is missing or not Ready gets
 * a default result rather than an error, while a Ready device without diagnostics gets null.
 */
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using System.Web.Http;
using DeviceStatus = Evvovik.Melretra.SidexisPlugin.Types.Devices.DeviceStatus;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice
{
    [RoutePrefix("api/synergy")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "s4sp.devices")]
    public class SynergyController : ApiController
    {
        private readonly IDeviceManager _deviceManager;

        public SynergyController(IDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }

        [HttpGet]
        [Route("{deviceId}/sensorPattern")]
        public DiagnosticsPattern GetSensorPattern(string deviceId)
        {
            var result = new DiagnosticsPattern();

            var device = _deviceManager.GetDevice(deviceId);
            if (device != null && device.DeviceStatus == DeviceStatus.Ready)
            {
                var diagnostics = device as IDiagnostics;
                if (diagnostics == null)
                {
                    return null;
                }

                // The status goes through the device's own setter; for UsbDevice that sends a
                // StatusChanged notification, so clients see Busy for the whole test.
                device.DeviceStatus = DeviceStatus.Busy;

                try
                {
                    result.IsPatternVerified = diagnostics.PerformSensorPatternTest();
                }
                finally
                {
                    // Ready is restored even when the test throws; the exception still reaches the
                    // caller.
                    device.DeviceStatus = DeviceStatus.Ready;
                }
            }

            return result;
        }

        [HttpGet]
        [Route("{deviceId}/usbPattern")]
        public DiagnosticsPattern GetUsbPattern(string deviceId)
        {
            var result = new DiagnosticsPattern();

            var device = _deviceManager.GetDevice(deviceId);
            if (device != null && device.DeviceStatus == DeviceStatus.Ready)
            {
                var diagnostics = device as IDiagnostics;
                if (diagnostics == null)
                {
                    return null;
                }

                device.DeviceStatus = DeviceStatus.Busy;

                // Unlike the sensor test, an exception here is caught and not rethrown. The device
                // goes back to Ready with exposure readiness off, and the result keeps the value
                // it was constructed with.
                try
                {
                    result.IsPatternVerified = diagnostics.PerformUsbPatternTest();
                    device.DeviceStatus = DeviceStatus.Ready;
                    device.ExposureReadiness = false;
                }
                catch
                {
                    device.DeviceStatus = DeviceStatus.Ready;
                    device.ExposureReadiness = false;
                }
            }

            return result;
        }

        [HttpGet]
        [Route("{deviceId}/diagnosticsHealth")]
        public DiagnosticHealth GetDiagnosticHealth(string deviceId)
        {
            DiagnosticHealth result = null;

            var device = _deviceManager.GetDevice(deviceId);
            if (device != null && device.DeviceStatus == DeviceStatus.Ready)
            {
                var diagnostics = device as IDiagnostics;
                if (diagnostics == null)
                {
                    return null;
                }

                device.DeviceStatus = DeviceStatus.Busy;

                DiagnosticHealth health;
                try
                {
                    // The health is read while the device is Busy; the mapping below runs after
                    // Ready has been restored.
                    health = diagnostics.GetDeviceHealth();
                }
                finally
                {
                    device.DeviceStatus = DeviceStatus.Ready;
                }

                if (health != null)
                {
                    result = new DiagnosticHealth();

                    // Only these four conditions are copied into the fresh result. Any other
                    // condition, such as the fault or info states UsbDevice can report, leaves
                    // ErrorCondition and IsHealthy at their defaults.
                    switch (health.ErrorCondition)
                    {
                        case DiagnosticHealth.StateTypeEnum.Error:
                            result.ErrorCondition = DiagnosticHealth.StateTypeEnum.Error;
                            result.IsHealthy = false;
                            break;

                        case DiagnosticHealth.StateTypeEnum.UsbTestFailure:
                            result.ErrorCondition = DiagnosticHealth.StateTypeEnum.UsbTestFailure;
                            result.IsHealthy = false;
                            break;

                        case DiagnosticHealth.StateTypeEnum.SensorFailure:
                            result.ErrorCondition = DiagnosticHealth.StateTypeEnum.SensorFailure;
                            result.IsHealthy = false;
                            break;

                        case DiagnosticHealth.StateTypeEnum.Ok:
                            result.ErrorCondition = DiagnosticHealth.StateTypeEnum.Ok;
                            result.IsHealthy = true;
                            break;
                    }
                }
            }

            // Reached when the device is missing, is not Ready, or reported no health; these cases
            // get an object marked unhealthy instead of null.
            if (result == null)
            {
                result = new DiagnosticHealth();
                result.IsHealthy = false;
            }

            return result;
        }
    }
}
