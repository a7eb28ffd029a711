// Stand-in for the operating system's device-change broadcasts: the WM_DEVICECHANGE messages (DBT_DEVICEARRIVAL,
// DBT_DEVICEREMOVECOMPLETE) that Windows sends to the windows registered for a device interface class, and that no
// other system sends. Simulated devices (stand-ins themselves) announce here their interface arriving and leaving;
// a notification provider that can't get the Windows messages listens here instead.
using System;

namespace DeviceBroadcasts
{
    public static class DeviceInterfaceBroadcasts
    {
        /// <summary>
        /// Raised with the interface class and the device path when a device interface arrives.
        /// </summary>
        public static event Action<Guid, string> Arrived;

        /// <summary>
        /// Raised with the interface class and the device path when a device interface is gone.
        /// </summary>
        public static event Action<Guid, string> Removed;

        public static void Arrive(Guid interfaceClass, string devicePath)
        {
            Arrived?.Invoke(interfaceClass, devicePath);
        }

        public static void Remove(Guid interfaceClass, string devicePath)
        {
            Removed?.Invoke(interfaceClass, devicePath);
        }
    }
}
