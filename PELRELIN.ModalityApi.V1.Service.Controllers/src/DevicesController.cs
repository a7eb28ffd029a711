using PELRELIN.ModalityApi.V1.Service.Extensions;
using PELRELIN.ModalityApi.V1.Types;
using log4net;
using Microsoft.Web.Http;
using Newtonsoft.Json;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using System.Web.Http.Description;
using DeviceInfo = PELRELIN.ModalityApi.V1.Types.DeviceInfo;
using SensorInfo = PELRELIN.ModalityApi.V1.Types.SensorInfo;

namespace PELRELIN.ModalityApi.V1.Service.Controllers
{
    /// <summary>
    ///     Modality device related REST API implementation.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/modality/v{version:apiVersion}/devices")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "pelrelin.devices")]
    public class DevicesController : ApiController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DevicesController));

        private readonly IDeviceManager _deviceManager;

        /// <summary>
        ///     Modality device related REST API implementation.
        /// </summary>
        public DevicesController(IDeviceManager deviceManager, HttpConfiguration webConfig)
        {
            _deviceManager = deviceManager;
            _webConfig = webConfig;
        }

        /// <summary>
        ///     Web configuration.
        /// </summary>
        private readonly HttpConfiguration _webConfig;

        /// <summary>
        ///     Get all devices.
        /// </summary>
        /// <remarks>Do not check if available - just return all connected ones.</remarks>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        public IEnumerable<DeviceInfo> Get()
        {
            return _deviceManager
                    .GetDevices()
                    .Select(d => d.GetDeviceInfo()?.ToV1DeviceInfo())
                    .Where(d => d != null);
        }

        /// <summary>
        ///     Get a specific device.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{deviceId}")]
        [ResponseType(typeof(DeviceInfo))]
        public IHttpActionResult GetDevice(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId);
            if (device == null)
            {
                return NotFound();
            }
            var deviceInfo = device.GetDeviceInfo();
            if (deviceInfo == null)
            {
                return NotFound();
            }
            return Ok(deviceInfo.ToV1DeviceInfo());
        }

        /// <summary>
        ///     Get detailed sensor information of device (if any).
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{deviceId}/sensor")]
        [ResponseType(typeof(SensorInfo))]
        public IHttpActionResult GetSensor(string deviceId)
        {
            var device = _deviceManager.GetDevice(deviceId);
            if (device == null)
            {
                return NotFound();
            }
            return Ok(device.GetSensorInfo()?.ToV1SensorInfo());
        }

        /// <summary>
        ///     Subscribe to device events and receive updates via event stream.
        /// </summary>
        /// <param name="heartbeat">Heartbeat interval to send comment lines (in ms, Min. 1s - Max. 60s).</param>
        /// <returns>Http response with open event stream.</returns>
        [HttpGet]
        [Route("subscribe")]
        public HttpResponseMessage SubscribeToDeviceEvents([FromUri] int heartbeat = 20000)
        {
            if (heartbeat != 0)
            {
                if (heartbeat < 1000 ||
                        heartbeat > 60000)
                {
                    Log.Warn($"Invalid Heartbeat interval supplied ({heartbeat})");
                    return new HttpResponseMessage(HttpStatusCode.BadRequest)
                    {
                        ReasonPhrase = $"Invalid heartbeat parameter."
                    };
                }
            }
            var response = Request.CreateResponse();
            response.Content = new PushStreamContent((stream, content, context) =>
            {
                // Create new client subscription.
                var client = new ClientSubscription<DeviceEventSubscriptionPayload>
                {
                    Stream = new StreamWriter(stream),
                    PushEvent = PushClientEventData,
                    SendHeartbeat = SendHeartbeat,
                    HeartbeatInterval = heartbeat
                };

                // Subscribe at server.
                _deviceManager.SubscribeToDeviceEvents(client);
            }, "text/event-stream");
            return response;
        }

        /// <summary>
        ///     Send heartbeat to a client subscribed to events.
        /// </summary>
        /// <param name="client">Client subscription.</param>
        private void SendHeartbeat(ClientSubscription<DeviceEventSubscriptionPayload> client)
        {
            var stream = client.Stream;
            var json = JsonConvert.SerializeObject(new { Value = client.HeartbeatInterval }, Formatting.None,
                _webConfig.Formatters.JsonFormatter.SerializerSettings);
            // Send heartbeat data.
            stream.WriteLine("event: heartbeat");
            stream.WriteLine("data: " + json);
            stream.WriteLine();
            stream.Flush();
        }

        /// <summary>
        ///     Push Event data to client.
        /// </summary>
        /// <param name="client">Client receiving event.</param>
        /// <param name="payload">Event payload.</param>
        private void PushClientEventData(ClientSubscription<DeviceEventSubscriptionPayload> client, DeviceEventSubscriptionPayload payload)
        {
            Log.Info("Pushing device event data");
            if (payload?.DeviceInfo == null || string.IsNullOrEmpty(payload.Action))
            {
                Log.Warn("Empty or missing payload - ignoring push for device event");
                return;
            }
            var stream = client.Stream;
            var content = new { Action = payload.Action, DeviceInfo = payload.DeviceInfo?.ToV1DeviceInfo() };
            var json = JsonConvert.SerializeObject(content, Formatting.None, _webConfig.Formatters.JsonFormatter.SerializerSettings);
            // Send data.
            stream.WriteLine("event: message");
            stream.WriteLine("data: " + json);
            stream.WriteLine();
            stream.Flush();
        }

    }
}
