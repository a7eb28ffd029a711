// Stand-in for the WiFi units' device service (a Windows COM server, CLSID 4F7B26BB-752D-426F-B5FE-E4A79390FC9B):
// the manager coclass the plugin activates. It presents the units of the appSetting PritenorUnits of the exe's
// config, "PATSerial=address[,SensorSerial]" separated by ';' (address: the unit's IP address, with a port when
// not 80, e.g. "PAT-0001=127.0.0.1:8081,SN-0042"); each unit's UUID is its PAT serial. While the plugin listens,
// every unit announces itself once a second, as the units' multicast announcements do.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;

namespace PritenorServiceLib
{
    public class PritenorDeviceManagerClass : PritenorDeviceManager
    {
        private static readonly Lazy<List<PritenorDeviceClass>> Units = new Lazy<List<PritenorDeviceClass>>(() =>
            (ConfigurationManager.AppSettings["PritenorUnits"] ?? string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(unit => unit.Split(new[] { '=' }, 2))
                .Select(unit => new PritenorDeviceClass(unit[0].Trim(), unit.Length > 1 ? unit[1].Split(',') : new string[0]))
                .ToList());

        private _IPritenorDeviceManagerEvents_OnMulticastEventEventHandler _onMulticastEvent;
        private Timer _announcements;

        public object FindDevice(string deviceUUID) => Units.Value.FirstOrDefault(unit => unit.DeviceUUID == deviceUUID);

        public object GetConnectedDevice() => Units.Value.FirstOrDefault(unit => unit.IsPairedToUs);

        public event _IPritenorDeviceManagerEvents_OnDeviceAddedEventHandler OnDeviceAdded;

        public event _IPritenorDeviceManagerEvents_OnDeviceRemovedEventHandler OnDeviceRemoved;

        public event _IPritenorDeviceManagerEvents_OnDeviceDisconnectedEventHandler OnDeviceDisconnected;

        public event _IPritenorDeviceManagerEvents_OnMulticastEventEventHandler OnMulticastEvent
        {
            add
            {
                _onMulticastEvent += value;
                _announcements = _announcements ?? new Timer(Announce, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            }
            remove
            {
                _onMulticastEvent -= value;
                if (_onMulticastEvent == null)
                {
                    _announcements?.Dispose();
                    _announcements = null;
                }
            }
        }

        private void Announce(object state)
        {
            foreach (var unit in Units.Value)
            {
                _onMulticastEvent?.Invoke(unit.DeviceUUID, unit.MulticastEventData());
            }
        }
    }
}
