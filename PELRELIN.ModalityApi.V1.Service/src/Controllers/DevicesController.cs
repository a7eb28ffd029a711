/*
 * Exposes the device manager's devices over HTTP as version 1 resources: a list of devices, a
 * single device, a device's sensor, and a server-sent event stream of device events. Each read
 * asks the injected IDeviceManager, then converts the result to the V1 types through the ToV1
 * extension methods. A subscription wraps the response stream in a ClientSubscription whose push
 * callbacks are this controller's private methods. Those callbacks serialize heartbeats and device
 * events with the application's configured JSON settings before writing them to the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using PELRELIN.ModalityApi.V1.Service.Extensions;
using PELRELIN.ModalityApi.V1.Types;
using log4net;
using Microsoft.Web.Http;
using Newtonsoft.Json;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using DeviceInfo = PELRELIN.ModalityApi.V1.Types.DeviceInfo;
using SensorInfo = PELRELIN.ModalityApi.V1.Types.SensorInfo;

namespace PELRELIN.ModalityApi.V1.Service.Controllers
{
    /// <summary>
    /// Controller for modality API service version 1.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/modality/v{version:apiVersion}/devices")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "pelrelin.devices")]
    public class DevicesController : ApiController
    {
        /// <summary>
        /// Devices the controller V1 constructor.
        /// </summary>
        /// <param name="deviceManager">The device manager.</param>
        /// <param name="webConfig">The web configuration.</param>
        public DevicesController(IDeviceManager deviceManager, HttpConfiguration webConfig)
        {
            _deviceManager = deviceManager;
            // The configuration is kept so that streamed event payloads are serialized with the
            // same JSON settings as ordinary responses.
            _webConfig = webConfig;
        }

        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        public IEnumerable<DeviceInfo> Get()
        {
            // Devices whose GetDeviceInfo returns null are filtered out, not returned as null
            // entries. The query is lazy, so the device manager is enumerated only when the result
            // is serialized.
            return _deviceManager.GetDevices()
                .Select(d =>
                {
                    var deviceInfo = d.GetDeviceInfo();
                    return deviceInfo?.ToV1DeviceInfo();
                })
                .Where(d => d != null);
        }

        /// <summary>
        /// Gets a specific device
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("{deviceId}")]
        [ResponseType(typeof(DeviceInfo))]
        public IHttpActionResult GetDevice(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId);
            // A missing device and a device without info both give 404, so callers cannot tell the
            // two cases apart.
            if (device == null)
                return NotFound();
            var deviceInfo = device.GetDeviceInfo();
            if (deviceInfo == null)
                return NotFound();
            return Ok(deviceInfo.ToV1DeviceInfo());
        }

        /// <summary>
        /// Gets the sensor of a specific device if available
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("{deviceId}/sensor")]
        [ResponseType(typeof(SensorInfo))]
        public IHttpActionResult GetSensor(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId);
            if (device == null)
                return NotFound();
            // A device without a sensor gives 200 with a null body rather than 404.
            return Ok(device.GetSensorInfo()?.ToV1SensorInfo());
        }

        /// <summary>
        /// Subscribes to device events.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("subscribe")]
        public HttpResponseMessage SubscribeToDeviceEvents([FromUri] int heartbeat = 20000)
        {
            // ensure we're serving heartbeat values based on the configured interval only
            if (heartbeat != default(int))
            {
                const int minHeartbeatMs = 1000;
                const int maxHeartbeatMs = 60000;
                // The bounds are inclusive: 1000 and 60000 pass, while 999 or 60001 give 400. A
                // value of 0 skips this check and is stored as the interval unchanged.
                if (heartbeat < minHeartbeatMs || heartbeat > maxHeartbeatMs)
                {
                    Log.Warn($"Invalid Heartbeat interval supplied ({heartbeat})");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = "Invalid heartbeat parameter."
                    };
                }
            }

            var response = Request.CreateResponse();
            // PushStreamContent runs this callback only once the response body starts to be
            // written, so the subscription is registered after the event-stream headers are sent.
            // The callback does not close the stream, which leaves it open for later pushes.
            response.Content = new PushStreamContent((stream, content, context) =>
            {
                // Store client subscription
                var client = new ClientSubscription<DeviceEventSubscriptionPayload>(stream)
                {
                    PushEvent = PushClientEventData,
                    PushHeartbeat = PushClientHeartbeatData,
                    HeartbeatInterval = heartbeat
                };
                // From here the device manager holds the subscription, and with it references to
                // this controller's push methods.
                _deviceManager.SubscribeToDeviceEvents(client);

            }, "text/event-stream");

            return response;
        }

        /// <summary>
        /// Builds an object whose single property holds the client's interval. With a 20000 ms
        /// interval, it serializes to one HeartbeatInterval property of 20000, named as the
        /// configured settings dictate.
        /// </summary>
        private void PushClientHeartbeatData(ClientSubscription<DeviceEventSubscriptionPayload> client)
        {
            // get custom heartbeat payload as per interval to maintain the connection
            var heartbeatPayload = JsonConvert.SerializeObject(new { client.HeartbeatInterval }, Formatting.None,
                _webConfig.Formatters.JsonFormatter.SerializerSettings);
            // push to client
            client.SendEventData(EventType.Heartbeat, heartbeatPayload);
        }

        /// <summary>
        /// Pushes the client event data.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="payload">The payload.</param>
        private void PushClientEventData(ClientSubscription<DeviceEventSubscriptionPayload> client, DeviceEventSubscriptionPayload payload)
        {
            Log.Info("Pushing device event data");

            // inspect and build proper payload for event types
            if (payload?.DeviceInfo == null || string.IsNullOrEmpty(payload.Action))
            {
                // A null payload, a null DeviceInfo, or a null or empty Action all end here, and
                // nothing is written to the client for that event.
                Log.Warn("Empty or missing payload - ignoring push for device event");
                return;
            }

            // The pushed JSON keeps the payload's Action string and replaces the device info with
            // its V1 form, so stream clients see the same device shape as the GET endpoints.
            var data = new
            {
                payload.Action,
                DeviceInfo = payload.DeviceInfo?.ToV1DeviceInfo()
            };

            var json = JsonConvert.SerializeObject(data, Formatting.None, _webConfig.Formatters.JsonFormatter.SerializerSettings);
            client.SendEventData(EventType.DeviceData, json);
        }

        /// <summary>
        /// One logger is shared by all controller instances, including callbacks that run after the
        /// request has returned.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DevicesController));
        private readonly IDeviceManager _deviceManager;
        private readonly HttpConfiguration _webConfig;
    }
}
