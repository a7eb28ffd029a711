/*
 * Exposes configuration and diagnostic operations for a device over HTTP routes keyed by a device
 * identifier. Each action first resolves the identifier through the injected device manager and
 * keeps the result only if it is a Wi-Fi device, answering 404 otherwise. Most actions then pass
 * the call to the device's Pritenor object, viewed as IPritenorConfiguration, and return its
 * result unchanged. The controller keeps no state between requests apart from the device manager,
 * so it enforces no call order, including among the three speed-test routes.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    /// <summary>
    /// Every route is appended to this prefix, so for device "abc" the serial action answers at
    /// api/pritenor/abc/sensor-serial. Callers must pass the API key authentication filter and hold
    /// the s4sp.devices role before any action runs.
    /// </summary>
    [RoutePrefix("api/pritenor")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "s4sp.devices")]
    public class PritenorController : ApiController
    {
        /// <summary>
        /// Set once in the constructor and only read afterward; every action uses it to look up the
        /// device.
        /// </summary>
        private readonly IDeviceManager _deviceManager;

        public PritenorController(IDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }
        [HttpGet]
        [Route("{deviceId}/interface-connection")]
        public string PerformInterfaceConnection(string deviceId)
        {
            // The as-cast yields null when GetDevice returns null and also when the returned
            // device is not an IWiFiDevice, so both cases end in the 404 below.
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The as-cast and the null-conditional call make the action return null, rather than
            // throw, when the Pritenor object is null or does not implement
            // IPritenorConfiguration. The same pattern repeats in every action below except the
            // serial lookup.
            return (device.PritenorDevice as IPritenorConfiguration)?.InterfaceConnection();
        }
        [HttpGet]
        [Route("{deviceId}/interface-to-sensor-connection")]
        public string PerformInterfaceToSensorConnection(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.InterfaceToSensorConnection();
        }
        [HttpGet]
        [Route("{deviceId}/sensor-connection")]
        public string PerformSensorConnection(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.SensorConnection();
        }
        [HttpGet]
        [Route("{deviceId}/sensor-diagnostics")]
        public string PerformSensorDiagnostics(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.SensorDiagnostics();
        }
        [HttpGet]
        [Route("{deviceId}/firmware-version")]
        public string GetDeviceFirmwareVersion(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.GetDeviceFirmwareVersion();
        }
        [HttpGet]
        [Route("{deviceId}/sensor-version")]
        public string GetSensorVersion(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.GetSensorVersion();
        }
        [HttpPost]
        [Route("{deviceId}/update-settings")]
        public string UpdateSettings(string deviceId, PritenorSettings settings)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }
            // The device check runs before the body check, so a request for an unknown device with
            // no settings gets 404, not 400. Because settings is a complex type, Web API binds it
            // from the request body, and a missing body leaves it null.
            if (settings == null)
            {
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.SavePritenorSettings(settings);
        }
        [HttpGet]
        [Route("{deviceId}/get-settings")]
        public string GetSettings(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.GetPritenorSettings();
        }
        /// <summary>
        /// The HttpResponseMessage built by the configuration is returned as-is, so its status code
        /// and content go straight to the client without content negotiation.
        /// </summary>
        [HttpGet]
        [Route("{deviceId}/prepare-speedtest")]
        public HttpResponseMessage PrepareSpeedTest(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.PrepareSpeedtest();
        }
        /// <summary>
        /// Unlike the neighbouring speed-test actions, this one returns a WebResponse object, so
        /// Web API content negotiation decides how that object is written to the response.
        /// </summary>
        [HttpGet]
        [Route("{deviceId}/run-speedtest")]
        public WebResponse RunSpeedTest(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.RunSpeedTest();
        }
        [HttpGet]
        [Route("{deviceId}/cleanup-speedtest")]
        public HttpResponseMessage CleanupSpeedTest(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return (device.PritenorDevice as IPritenorConfiguration)?.CleanupSpeedTest();
        }
        [HttpGet]
        [Route("{deviceId}/sensor-serial")]
        public string GetSensorSerial(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId) as IWiFiDevice;
            if (device == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The serial is read straight from the Pritenor object's SensorSerial property, with
            // no IPritenorConfiguration cast, so this action does not depend on that interface
            // being implemented.
            return device.PritenorDevice.SensorSerial;
        }
    }
}
