// Stand-in for the WiFi units' device service (a Windows COM server): the device coclass, one per unit of the
// manager's setting. It keeps the pairing (Client: this machine's name when paired), the sensor's readiness and
// its parameters, and reports them in the service's XML documents. It holds no image.
using System;
using System.Xml.Linq;

namespace PritenorServiceLib
{
    public class PritenorDeviceClass : PritenorDevice
    {
        private const int NoImageInBuffer = -14;

        private bool _sensorReady;
        private string _parameters = "<PritenorParamInfo><BinnedMode>Unbinned</BinnedMode></PritenorParamInfo>";

        public PritenorDeviceClass(string patSerial, string[] addressAndSensorSerial)
        {
            DeviceUUID = PATSerial = patSerial;
            PATIPAddress = addressAndSensorSerial.Length > 0 ? addressAndSensorSerial[0].Trim() : string.Empty;
            SensorSerial = addressAndSensorSerial.Length > 1 ? addressAndSensorSerial[1].Trim() : string.Empty;
        }

        public string DeviceUUID { get; set; }

        public string PATSerial { get; set; }

        public string SensorSerial { get; set; }

        public string BatteryStrength { get; set; } = "100";

        public string Client { get; set; } = string.Empty;

        public string PATIPAddress { get; set; }

        public string LastKnownClient { get; set; } = string.Empty;

        public bool IsInUseByAnyClient => !string.IsNullOrEmpty(Client);

        public bool IsPairedToUs => string.Equals(Client, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

        public event _IPritenorDeviceEvents_OnDataReceivedEventHandler OnDataReceived;

        public event _IPritenorDeviceEvents_OnDeviceStatusEventHandler OnDeviceStatus;

        public int InitializeSensor() => SetSensorReady(true);

        public int UninitializeSensor() => SetSensorReady(false);

        public int RequestStatus(out string status)
        {
            status = Status();
            return 0;
        }

        public int ReadSensorInfo(out string sensorInfo)
        {
            sensorInfo = new XElement("SensorInformation",
                new XElement("PermanentInfo", new XElement("SerialNumberAscii", SensorSerial))).ToString();
            return 0;
        }

        public int ReadParameters(out string xmlData)
        {
            xmlData = _parameters;
            return 0;
        }

        public int WriteParameters(string xmlData)
        {
            _parameters = xmlData;
            return 0;
        }

        public int RequestData(int dataID) => NoImageInBuffer;

        public int ReadData(int dataID, out object data, out string metaData)
        {
            data = null;
            metaData = null;
            return NoImageInBuffer;
        }

        public string MulticastEventData() => new XElement("PATMulticastEventData",
            new XElement("PATSerial", PATSerial),
            new XElement("SensorSerial", SensorSerial),
            new XElement("BatteryStrength", BatteryStrength),
            new XElement("ConnectedClient", Client)).ToString();

        private int SetSensorReady(bool ready)
        {
            _sensorReady = ready;
            OnDeviceStatus?.Invoke(Status());
            return 0;
        }

        private string Status() => new XElement("DeviceStatusInformation",
            new XElement("DeviceState", "ImageRead"),
            new XElement("DataReady", "NoImage"),
            new XElement("SensorState", _sensorReady ? "ExpReady" : "Idle"),
            new XElement("SensorErrorCode", "0"),
            new XElement("SensorSerial", SensorSerial)).ToString();
    }
}
