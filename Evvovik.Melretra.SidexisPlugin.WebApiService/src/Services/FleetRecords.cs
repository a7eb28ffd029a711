using System;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// A device added or removed ("Added", "Removed"): a row of the fleet history's "device" collection.
  /// </summary>
  public class DeviceFleet
  {
    public DateTime Timestamp { get; set; }
    public string DeviceId { get; set; }
    public string Action { get; set; }
    public DeviceInfo DeviceInfo { get; set; }
  }

  /// <summary>
  /// A sensor added, removed or its device's status changed: a row of the "sensor" collection.
  /// </summary>
  public class SensorFleet
  {
    public DateTime Timestamp { get; set; }
    public string Action { get; set; }
    public string DeviceId { get; set; }
    public DeviceStatus DeviceStatus { get; set; }
    public SensorInfo SensorInfo { get; set; }
  }

  /// <summary>
  /// An image acquired in a session: a row of the "image" collection.
  /// </summary>
  public class ImageFleet
  {
    public DateTime Timestamp { get; set; }
    public string SessionId { get; set; }
    public ImageInfo ImageInfo { get; set; }
  }

  /// <summary>
  /// A start of the service: a row of the "software" collection.
  /// </summary>
  public class SoftwareFleet
  {
    public DateTime Timestamp { get; set; }
    public string SoftwareVersion { get; set; }
  }

  /// <summary>
  /// An event a device reported, with its code: a row of the "events" collection.
  /// </summary>
  public class EventsFleet
  {
    public DateTime Timestamp { get; set; }
    public string DeviceId { get; set; }
    public string SensorSerial { get; set; }
    public string Description { get; set; }
    public int DeviceCode { get; set; }
  }
}
