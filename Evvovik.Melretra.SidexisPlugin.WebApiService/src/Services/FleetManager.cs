/*
 * Records a history of device, sensor, image, software-start and event occurrences in a local
 * LiteDB file, one document per occurrence. The constructor fixes the database path under the
 * common application data folder and writes a software-start record. It then subscribes to the
 * device and acquisition managers, whose events pass through private handlers into the public
 * recording methods. Each public method logs at debug level and hands off to a matching private
 * writer. That writer opens the database, inserts into a named collection ("device", "sensor",
 * "image", "software" or "events") and disposes the connection, logging and swallowing any
 * exception.
 */
using System;
using System.IO;

using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.FleetManagement;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using System.Reflection;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;

using log4net;

using LiteDB;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  public class FleetManager : IFleetManager
  {
    static readonly ILog Log = LogManager.GetLogger(typeof(FleetManager));

    private readonly IDeviceManager _deviceManager;

    private readonly IAcquisitionManager _acquisitionManager;

    /// <summary>
    /// Set once in the constructor to the full .db path; every writer builds its connection string
    /// from it.
    /// </summary>
    public string DataBaseConnectionStringFilename { get; private set; }

    /// <summary>
    /// Applied to every connection the writers open, so all five collections are reached through
    /// the same connection mode.
    /// </summary>
    public ConnectionType DataBaseConnectionType { get; }

    public Version ApplicationVersion { get; }

    public FleetManager(IDeviceManager deviceManager, IAcquisitionManager acquisitionManager)
    {
      var folderPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        @"Evvovik\IntraoralSensors\"
        );

      Directory.CreateDirectory(folderPath);
      DataBaseConnectionStringFilename = Path.Combine(folderPath,
                @"IntraoralSensorsData.db");
      DataBaseConnectionType = ConnectionType.Shared;

      // Both null-conditionals let this be null; the software-start writer then throws inside its
      // try, so only an error is logged and no record is written.
      ApplicationVersion = Assembly.GetExecutingAssembly()?.GetName()?.Version;
      // Must come after the path, connection type and version are assigned, because the writer
      // reads all three; it needs neither manager, so it can run before they are stored.
      SoftwareStarted();

      _deviceManager = deviceManager;
      _acquisitionManager = acquisitionManager;

      // From here on, manager events reach the database through the handlers below, each write
      // running synchronously on the thread that raised the event.
      _deviceManager.OnDeviceRemoved += OnDeviceRemoved;
      _deviceManager.OnDeviceAdded += OnDeviceAdded;
      _deviceManager.OnDeviceChanged += OnDeviceChanged;

      _acquisitionManager.OnImageAcquired += OnImageAcquired;

      // Map JObject values through the extension methods
      BsonMapper.Global.RegisterType(
          o => o.ToBsonDocument(),
          value => value.AsDocument.ToJObject()
      );

      Log.Info($"Created Fleet Manager (v{ApplicationVersion}) with default connection string: {DataBaseConnectionStringFilename}");
    }

    /// <summary>
    /// A null device yields null info, and the writer then drops the add entirely.
    /// </summary>
    private void OnDeviceAdded(IDevice device)
    {
      var deviceInfo = device?.GetDeviceInfo();
      DeviceAddedRemoved(deviceInfo, true);
    }

    /// <summary>
    /// A null device still produces a "Removed" record, with null DeviceId and DeviceInfo.
    /// </summary>
    private void OnDeviceRemoved(IDevice device)
    {
      var deviceInfo = device?.GetDeviceInfo();
      DeviceAddedRemoved(deviceInfo, false);
    }

    private void OnImageAcquired(ImageInfo image, string sessionId)
    {
      ImageAcquired(image, sessionId);
    }

    private void OnDeviceChanged(IDevice device, DeviceModification deviceModification)
    {
      // With a null device, sensor info and device id are both stored as null.
      var sensorInfo = device?.GetSensorInfo();
      var deviceId = device?.DeviceId;
      // A null device is recorded with Error status rather than left without a status.
      var deviceStatus = device?.DeviceStatus ?? DeviceStatus.Error;
      SensorChanged(sensorInfo, deviceId, deviceModification, deviceStatus);
    }

    public void DeviceAddedRemoved(DeviceInfo device, bool added)
    {
      Log.Debug($"DeviceChanged called for device id {device?.DeviceId} added = {added}");
      DeviceAddedRemovedLiteDb(device, added);
    }

    public void ImageAcquired(ImageInfo image, string sessionId)
    {
      Log.Debug("ImageAcquired called with image id " + image?.Id + " for Session " + sessionId);
      ImageAcquiredLiteDb(image, sessionId);
    }

    /// <summary>
    /// Maps the modification to an action text and writes one "sensor" record; a SensorRemoved
    /// change, for example, is stored with Action "removed". Any value outside the three listed
    /// cases is ignored without a write or further log.
    /// </summary>
    public void SensorChanged(SensorInfo sensor, string deviceId, DeviceModification deviceModification, DeviceStatus deviceStatus)
    {
      Log.Debug("SensorChange called with sensor serial " + sensor?.SerialNumber);
      string action;
      switch (deviceModification)
      {
        case DeviceModification.SensorAdded:
          action = "added";
          SensorChangedLiteDb(sensor, deviceId, action, deviceStatus);
          break;
        case DeviceModification.SensorRemoved:
          action = "removed";
          SensorChangedLiteDb(sensor, deviceId, action, deviceStatus);
          break;
        case DeviceModification.StatusChanged:
          action = "status changed";
          SensorChangedLiteDb(sensor, deviceId, action, deviceStatus);
          break;
        default:
          break;
      }
    }

    public void SoftwareStarted()
    {
      Log.Debug($"SoftwareStarted called with version {ApplicationVersion}");
      SoftwareStartedLiteDb();
    }

    public void EventDetected(string deviceId, string sensorSerial, string eventDescription, int eventCode)
    {
      Log.Debug($"EventDetected called with eventDescription: {eventDescription} and eventCode: {eventCode}");
      EventDetectedLiteDb(deviceId, sensorSerial, eventDescription, eventCode);
    }

    private void DeviceAddedRemovedLiteDb(DeviceInfo device, bool added)
    {
      // Only a null addition is skipped; a null removal falls through and is recorded so the
      // removal is still visible in the history.
      if (added && device == null)
      {
        return;
      }

      try
      {
        // A fresh connection is opened and disposed per record, so no database handle is kept
        // between events.
        using (var db = new LiteDatabase(
            new ConnectionString(DataBaseConnectionStringFilename)
            { Connection = DataBaseConnectionType }))
        {
          var deviceFleetCol = db.GetCollection<DeviceFleet>("device");
          // Timestamp is local time from DateTime.Now, as in every other writer here.
          var deviceFleet = new DeviceFleet()
          {
            Timestamp = DateTime.Now,
            DeviceId = device?.DeviceId,
            Action = added ? "Added" : "Removed",
            DeviceInfo = device,
          };

          var result = deviceFleetCol.Insert(deviceFleet);
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception encountered in DeviceChangedLiteDb", e);
      }
    }

    /// <summary>
    /// Writes unconditionally, even when sensor or deviceId is null, since the caller has already
    /// filtered by modification.
    /// </summary>
    private void SensorChangedLiteDb(SensorInfo sensor, string deviceId, string action, DeviceStatus deviceStatus)
    {
      try
      {
        using (var db = new LiteDatabase(
            new ConnectionString(DataBaseConnectionStringFilename)
            { Connection = DataBaseConnectionType }))
        {
          var sensorFleetCol = db.GetCollection<SensorFleet>("sensor");
          var sensorFleet = new SensorFleet()
          {
            Timestamp = DateTime.Now,
            Action = action,
            DeviceId = deviceId,
            DeviceStatus = deviceStatus,
            SensorInfo = sensor
          };

          var result = sensorFleetCol.Insert(sensorFleet);
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception encountered in SensorChangedLiteDb", e);
      }
    }

    private void ImageAcquiredLiteDb(ImageInfo image, string sessionId)
    {
      // A null image is dropped silently apart from the caller's debug line, unlike sensor and
      // event writes, which store nulls.
      if (image == null)
      {
        return;
      }

      try
      {
        using (var db = new LiteDatabase(
            new ConnectionString(DataBaseConnectionStringFilename)
            { Connection = DataBaseConnectionType }))
        {
          var imageFleetCol = db.GetCollection<ImageFleet>("image");
          // The session id is stored as given, including null.
          var imageFleet = new ImageFleet()
          {
            Timestamp = DateTime.Now,
            SessionId = sessionId,
            ImageInfo = image
          };

          var result = imageFleetCol.Insert(imageFleet);
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception encountered in ImageChangedLiteDb", e);
      }
    }

    private void SoftwareStartedLiteDb()
    {
      try
      {
        using (var db = new LiteDatabase(
            new ConnectionString(DataBaseConnectionStringFilename)
            { Connection = DataBaseConnectionType }))
        {
          var softwareFleetCol = db.GetCollection<SoftwareFleet>("software");
          // One "software" document is added per FleetManager construction, giving a start-up
          // history keyed by version string.
          var softwareFleet = new SoftwareFleet()
          {
            Timestamp = DateTime.Now,
            SoftwareVersion = ApplicationVersion.ToString()
          };

          var result = softwareFleetCol.Insert(softwareFleet);
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception encountered in SoftwareStartedLiteDb", e);
      }
    }

    /// <summary>
    /// No argument is checked: nulls for any of the strings are stored as they are.
    /// </summary>
    private void EventDetectedLiteDb(string deviceId, string sensorSerial, string eventDescription, int eventCode)
    {
      try
      {
        using (var db = new LiteDatabase(
            new ConnectionString(DataBaseConnectionStringFilename)
            { Connection = DataBaseConnectionType }))
        {
          var eventsFleetCol = db.GetCollection<EventsFleet>("events");
          // The incoming eventCode is stored in the DeviceCode field, and the description in
          // Description.
          var eventsFleet = new EventsFleet()
          {
            Timestamp = DateTime.Now,
            DeviceId = deviceId,
            SensorSerial = sensorSerial,
            Description = eventDescription,
            DeviceCode = eventCode
          };

          var result = eventsFleetCol.Insert(eventsFleet);
        }
      }
      catch (Exception e)
      {
        Log.Error("Exception encountered in EventDetectedLiteDb", e);
      }
    }

  }
}
