/*
 * Exposes the loaded device modules and their devices over HTTP, for callers that pass API-key
 * basic authentication and hold the s4sp.devices role. Module names come from the registrar, and
 * devices come from the device manager, which looks them up using the module name as the device
 * type. The subscribe endpoint keeps a server-sent event stream open: it wraps the response stream
 * in a ClientSubscription, hands it to the device manager, and supplies two callbacks that
 * serialize heartbeats and device events. Both callbacks use the Web API JSON formatter's
 * settings, so pushed payloads are shaped like ordinary responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers
{
  [RoutePrefix("api/modules")]
  [ApiKeyBasicAuthentication]
  [Authorize(Roles = "s4sp.devices")]
  public class DeviceModuleController : ApiController
  {
    private readonly IDeviceModuleRegistrar _moduleRegistrar;
    private readonly IDeviceManager _deviceManager;
    /// <summary>
    /// Only its JSON formatter's serializer settings are used, and both push callbacks rely on
    /// them.
    /// </summary>
    private readonly HttpConfiguration _webConfig;

    public DeviceModuleController(IDeviceModuleRegistrar moduleRegistrar, IDeviceManager deviceManager, HttpConfiguration webConfig)
    {
      _moduleRegistrar = moduleRegistrar;
      _deviceManager = deviceManager;
      _webConfig = webConfig;
    }

    [HttpGet]
    [Route("")]
    public IEnumerable<string> GetModules()
    {
      return _moduleRegistrar.GetLoadedDeviceModules();
    }

    [HttpGet]
    [Route("{deviceModule}")]
    public bool DoesModuleExist(string deviceModule)
    {
      // Contains compares with case-sensitive string equality, so "Foo" does not match "foo". An
      // unknown module gives false, not 404.
      return _moduleRegistrar.GetLoadedDeviceModules().Contains(deviceModule);
    }

    [HttpGet]
    [Route("{deviceModule}/devices")]
    public IEnumerable<string> GetDeviceIdsForModule(string deviceModule)
    {
      // Select is deferred, so the ids are projected when the result is serialized, not inside
      // this method.
      return _deviceManager.GetDevicesByType(deviceModule).Select(d => d.DeviceId);
    }

    [HttpGet]
    [Route("{deviceModule}/devices/{deviceId}")]
    public DeviceInfo GetDevice(string deviceModule, string deviceId)
    {
      // The id must match exactly, and if two devices share an id only the first is used.
      var device = _deviceManager.GetDevicesByType(deviceModule).FirstOrDefault(d => d.DeviceId == deviceId);
      if (device == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      var deviceInfo = device.GetDeviceInfo();

      // A device that exists but reports no info is also answered with 404.
      if (deviceInfo == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      return deviceInfo;
    }

    [HttpGet]
    [Route("{deviceModule}/devices/{deviceId}/sensor")]
    public SensorInfo GetSensor(string deviceModule, string deviceId)
    {
      var device = _deviceManager.GetDevicesByType(deviceModule).FirstOrDefault(d => d.DeviceId == deviceId);
      if (device == null)
      {
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }
      // Unlike GetDevice, a null sensor info is returned as it is, with no 404.
      return device.GetSensorInfo();
    }
    
    [HttpGet]
    [Route("subscribe")]
    public HttpResponseMessage SubscribeToDeviceEvents([FromUri] int heartbeat = 20000)
    {
      // A heartbeat of 0 skips the range check. Any other value must lie between 1000 and 60000
      // inclusive, so 500 or 70000 gets 400, and the default is 20000.
      if (heartbeat != 0)
      {
        if (heartbeat < 1000 || heartbeat > 60000)
        {
          return new HttpResponseMessage(HttpStatusCode.BadRequest)
          {
            ReasonPhrase = "Invalid heartbeat parameter."
          };
        }
      }

      var response = Request.CreateResponse();
      // The callback runs when the response body is written, not during this method. The stream is
      // left open so the device manager can keep pushing into it.
      response.Content = new PushStreamContent((stream, content, context) =>
      {
        var client = new ClientSubscription<DeviceEventSubscriptionPayload>(stream)
        {
          PushEvent = PushClientEventData,
          PushHeartbeat = PushClientHeartbeatData,
          HeartbeatInterval = heartbeat
        };
        _deviceManager.SubscribeToDeviceEvents(client);
      }, "text/event-stream");

      return response;
    }

    private void PushClientHeartbeatData(ClientSubscription<DeviceEventSubscriptionPayload> client)
    {
      // The body carries the interval, such as 20000, under a Data property whose name casing
      // follows the formatter settings.
      var heartbeat = new { Data = client.HeartbeatInterval };
      var json = Newtonsoft.Json.JsonConvert.SerializeObject(heartbeat, Newtonsoft.Json.Formatting.None, _webConfig.Formatters.JsonFormatter.SerializerSettings);
      client.SendEventData(EventType.Heartbeat, json);
    }

    private void PushClientEventData(ClientSubscription<DeviceEventSubscriptionPayload> client, DeviceEventSubscriptionPayload payload)
    {
      // A payload that lacks device info or an action is dropped without sending anything to the
      // client.
      if (payload?.DeviceInfo == null || string.IsNullOrEmpty(payload.Action))
      {
        return;
      }

      // The action becomes the event name, and the device info becomes its data.
      var eventPayload = new { Event = payload.Action, Data = payload.DeviceInfo };
      var serializerSettings = _webConfig.Formatters.JsonFormatter.SerializerSettings;
      var data = Newtonsoft.Json.JsonConvert.SerializeObject(eventPayload, Newtonsoft.Json.Formatting.None, serializerSettings);
      client.SendEventData(EventType.MessageEvent, data);
    }
  }
}
