// The device service's coclasses and events as this assembly uses them, beside IPritenorDevice.
// The device coclass carries IPritenorDevice's IID, as a coclass interface does. The IIDs of the
// manager's interface and of the event interfaces are not in the tree, so those are plain interfaces here:
// a COM server's objects reach them only once the server's type library declarations take their place. The
// stand-in of the service (stubs/PritenorServiceLib) implements them as they are.
using System.Runtime.InteropServices;

namespace PritenorServiceLib
{
    [ComImport]
    [Guid("E43AE360-5E76-4C8A-A99E-BA8DA24F300E")]
    public interface PritenorDevice : IPritenorDevice, _IPritenorDeviceEvents_Event
    {
    }

    public interface _IPritenorDeviceEvents_Event
    {
        /// <summary>
        /// Progress of a RequestData transfer; the data can be read once numBytesReceived reaches totalBytes.
        /// </summary>
        event _IPritenorDeviceEvents_OnDataReceivedEventHandler OnDataReceived;

        /// <summary>
        /// The unit's status (DeviceStatusInformation XML) whenever it changes.
        /// </summary>
        event _IPritenorDeviceEvents_OnDeviceStatusEventHandler OnDeviceStatus;
    }

    public delegate void _IPritenorDeviceEvents_OnDeviceStatusEventHandler([In] string statusXml);

    /// <summary>
    /// Created by its CLSID 4F7B26BB-752D-426F-B5FE-E4A79390FC9B; it finds the units on the network.
    /// </summary>
    public interface PritenorDeviceManager : IPritenorDeviceManager, _IPritenorDeviceManagerEvents_Event
    {
    }

    public interface IPritenorDeviceManager
    {
        /// <summary>
        /// The unit (a PritenorDevice) with that UUID, or null.
        /// </summary>
        object FindDevice([In] string deviceUUID);

        /// <summary>
        /// The unit paired to this machine, or null.
        /// </summary>
        object GetConnectedDevice();
    }

    public interface _IPritenorDeviceManagerEvents_Event
    {
        event _IPritenorDeviceManagerEvents_OnDeviceAddedEventHandler OnDeviceAdded;

        event _IPritenorDeviceManagerEvents_OnDeviceRemovedEventHandler OnDeviceRemoved;

        event _IPritenorDeviceManagerEvents_OnDeviceDisconnectedEventHandler OnDeviceDisconnected;

        /// <summary>
        /// A unit's announcement (PATMulticastEventData XML), repeated while the unit is on the network.
        /// </summary>
        event _IPritenorDeviceManagerEvents_OnMulticastEventEventHandler OnMulticastEvent;
    }

    public delegate void _IPritenorDeviceManagerEvents_OnDeviceAddedEventHandler([In] string deviceUUID);

    public delegate void _IPritenorDeviceManagerEvents_OnDeviceRemovedEventHandler([In] string deviceUUID);

    public delegate void _IPritenorDeviceManagerEvents_OnDeviceDisconnectedEventHandler([In] string deviceUUID);

    public delegate void _IPritenorDeviceManagerEvents_OnMulticastEventEventHandler([In] string deviceUUID, [In] string eventData);
}
