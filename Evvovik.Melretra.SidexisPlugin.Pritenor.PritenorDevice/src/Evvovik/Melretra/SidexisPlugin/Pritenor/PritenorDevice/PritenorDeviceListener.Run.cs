/*
 * Starts and stops listening to the device service's manager. Run creates the manager, stores it
 * in the shared field and subscribes four handlers to its events. Stop takes the manager out of
 * that field first, unsubscribes the same handlers and releases the COM object. A second Stop, or
 * a Stop after a Run that found no manager, therefore does nothing.
 */
using System.Runtime.InteropServices;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    public partial class PritenorDeviceListener
    {
        /// <summary>
        /// Creates the device service's manager and listens to its events until Stop. Units become devices
        /// through their multicast announcements. Without the device service nothing is listened to.
        /// </summary>
        public void Run()
        {
            Log.Info("Starting to listen to the Pritenor device service.");
            _pritenorComDeviceManager = CreatePritenorDeviceManager();
            // The field stays null here, so a later Stop returns without work.
            if (_pritenorComDeviceManager == null)
            {
                return;
            }

            _pritenorComDeviceManager.OnDeviceAdded += PritenorComDeviceManager_OnDeviceAdded;
            _pritenorComDeviceManager.OnDeviceRemoved += PritenorComDeviceManager_OnDeviceRemoved;
            _pritenorComDeviceManager.OnDeviceDisconnected += PritenorComDeviceManager_OnDeviceDisconnected;
            _pritenorComDeviceManager.OnMulticastEvent += PritenorComDeviceManager_OnMulticastEvent;
        }

        public void Stop()
        {
            // Clearing the field before anything else makes a repeated Stop see null and return at
            // once.
            var manager = _pritenorComDeviceManager;
            _pritenorComDeviceManager = null;
            if (manager == null)
            {
                return;
            }

            Log.Info("Stopping to listen to the Pritenor device service.");
            manager.OnDeviceAdded -= PritenorComDeviceManager_OnDeviceAdded;
            manager.OnDeviceRemoved -= PritenorComDeviceManager_OnDeviceRemoved;
            manager.OnDeviceDisconnected -= PritenorComDeviceManager_OnDeviceDisconnected;
            manager.OnMulticastEvent -= PritenorComDeviceManager_OnMulticastEvent;
            // FinalReleaseComObject drops every runtime reference to the COM object at once and
            // throws for a plain managed object, which the check rules out.
            if (Marshal.IsComObject(manager))
            {
                Marshal.FinalReleaseComObject(manager);
            }
        }
    }
}
