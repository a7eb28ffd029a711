/*
 * Wraps one transmitter unit that is registered in a COM device manager and found by its UUID, and
 * turns the unit's status XML into an ImageStatus that raises an event whenever it changes. Each
 * property that reads ComDevice creates a new manager and looks the device up again, so no COM
 * reference is kept between calls. Status arrives through OnPritenorDeviceStatus or through the
 * RequestStatus call in EnableExposureReadiness. Both paths deserialize it and pass it to
 * UpdateImageStatusFromPritenorStatus, which also stores _lastStatus; IsPatSleeping reads
 * _lastStatus to block sensor and parameter calls. Versions, diagnostics, speed tests and settings
 * go over plain HTTP to the unit's IP address, with URLs built by CreateUrl. Each data test sends
 * a trigger request and then reads a result file that all the tests share.
 */
using log4net;
using Newtonsoft.Json;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    public partial class PritenorDevice : IPritenorDevice, IDisposable, IPritenorConfiguration
    {
        #region Private Fields

        /// <summary>
        /// One logger shared by every instance; all failures in this class are logged here rather
        /// than thrown, except where noted.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(PritenorDevice));

        /// <summary>
        /// Backing field for ImageStatus; assign through the property so the change event fires.
        /// </summary>
        private ImageStatus _imageStatus;
        /// <summary>
        /// Read only by UpdateImageStatusFromPritenorStatus. When it is true, the device is back in
        /// ImageRead and still paired to us, the status is forced to ImageAvailable.
        /// </summary>
        private bool _isImageLost;

        /// <summary>
        /// The only COM reference that Dispose releases; the ComDevice property never uses it and
        /// looks the device up afresh instead.
        /// </summary>
        private PritenorServiceLib.PritenorDevice _pritenorComDevice;
        /// <summary>
        /// Makes Dispose run its release logic at most once, whether it is called directly or from
        /// the finalizer.
        /// </summary>
        private bool _disposed;

        private readonly object _lockInitialize = new object();

        private const string PritenorFirmwareVersionUrl = "cgi-bin/getversion.cgi";
        private const string PritenorFpgaVersionUrl = "cgi-bin/getfpgaversion.cgi";
        private const string PritenorSettingsUpdateUrl = "cgi-bin/changesettings.cgi";
        private const string PritenorGetSettingsUrl = "cgi-bin/getsettings.cgi";
        /// <summary>
        /// The query string is fixed in the constant, so GetSensorVersion always asks for the short
        /// form.
        /// </summary>
        private const string PritenorSensorVersion = "cgi-bin/getsensorversion.cgi?SHORT_NOTATION";
        private const string PritenorPrepareSpeedTestUrl = "cgi-bin/prepare_speedtest.cgi";
        /// <summary>
        /// Trigger variants of the same script: SENSOR is used by InterfaceToSensorConnection, FPGA
        /// by InterfaceConnection, and the bare path by SensorConnection.
        /// </summary>
        private const string PritenorInterfaceDiagnosticsSensor = "cgi-bin/prepare_datatests.cgi?SENSOR";
        private const string PritenorSensorDiagnostics = "cgi-bin/request_device_status.cgi";
        /// <summary>
        /// Not a script but a file that RunSpeedTest downloads in full.
        /// </summary>
        private const string PritenorRunSpeedTestUrl = "sample.img";
        private const string PritenorInterfaceDiagnosticsFpga = "cgi-bin/prepare_datatests.cgi?FPGA";
        private const string PritenorCleanupSpeedTestUrl = "cgi-bin/cleanup_speedtest.cgi";
        /// <summary>
        /// The same result path is read by all three data tests straight after their trigger
        /// request.
        /// </summary>
        private const string PritenorInterfaceDiagnosticsResult = "files/pattern_result";
        private const string PritenorInterfaceDiagnosticsExternTrigger = "cgi-bin/prepare_datatests.cgi";

        // SYNERGY-15476: To avoid rate limiting from the PAT, cache
        // the sensor information after the first successful retrieval.
        private SensorInformation _sensorInformation;

        /// <summary>
        /// Last DeviceStatus handed to UpdateImageStatusFromPritenorStatus, null included; it is
        /// cleared in the constructor and on disconnect. IsPatSleeping treats null as awake.
        /// </summary>
        private DeviceStatus _lastStatus;
        private bool isInitializationCancelled;
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Takes only DeviceUUID from the passed COM object and logs its IP and serial without
        /// keeping the reference; later access always goes through the ComDevice lookup by UUID.
        /// </summary>
        public PritenorDevice(PritenorServiceLib.IPritenorDevice comDevice)
        {
            DeviceUUID = comDevice.DeviceUUID;
            // Goes through the setter, so an event fires here only if Waiting differs from the
            // field's default value; the event's no-op default handler means no subscriber is
            // needed.
            ImageStatus = ImageStatus.Waiting;
            _lastStatus = null;

            Log.Debug($"Pritenor device created with IP: {comDevice.PATIPAddress} and Serial: {comDevice.PATSerial}");

            // SYNERGY-16970: Don't wait for the Get Version to return, since as part of setup, this
            // comes back on a loop
            Task.Factory.StartNew(() =>
                {
                    // Runs on a long-running task so construction returns at once. Firmware is
                    // fetched before FPGA, and both properties stay null until their fetch
                    // finishes, or for good if the unit does not answer, because ReadTextFromUrl
                    // then returns null.
                    Version = GetDeviceFirmwareVersion();
                    VersionFpga = GetDeviceFpgaVersion();
                }, TaskCreationOptions.LongRunning);
            
        }

        #endregion Public Constructors

        #region Public Properties

        internal PATMulticastEventData MulticastData { get; set; }

        internal bool IsPatSleeping
        {
            get
            {
                // Lifted nullable operators: with no status, the & yields null and null > 0 is
                // false. With PowerStatus holding the IsSleeping bit, the & is non-zero and the
                // result is true.
                var result = (_lastStatus?.PowerStatus & PowerStatusFlags.IsSleeping) > 0;
                return result;
            }
        }
        #endregion Public Properties

        #region IPritenorDevice Members

        /// <summary>
        /// Returns null when manager creation fails, the UUID is not found, or the object does not
        /// implement the interface. Properties that null-check and then read it perform two full
        /// lookups.
        /// </summary>
        private PritenorServiceLib.IPritenorDevice ComDevice
        {
            get
            {
                var manager = CreatePritenorDeviceManager();
                return manager?.FindDevice(DeviceUUID) as PritenorServiceLib.IPritenorDevice;
            }
        }

        /// <summary>
        /// DeviceName and DeviceSerial both return PATSerial, so they are always equal.
        /// </summary>
        public string DeviceName => ComDevice != null ? ComDevice.PATSerial : string.Empty;

        public string DeviceUUID { get; set; }

        public string DeviceSerial => ComDevice != null ? ComDevice.PATSerial : string.Empty;

        public string SensorSerial => ComDevice != null ? ComDevice.SensorSerial : string.Empty;

        public string Version { get; private set; }

        public string VersionFpga { get; private set; }

        /// <summary>
        /// Any lookup failure counts as not paired, which makes the guarded methods below skip
        /// their COM calls.
        /// </summary>
        public bool IsInitialized => ComDevice?.IsPairedToUs ?? false;

        /// <summary>
        /// The private setter raises OnImageStatusChanged only on an actual change, so repeated
        /// identical statuses from the device do not notify listeners again.
        /// </summary>
        public ImageStatus ImageStatus
        {
            get { return _imageStatus; }
            private set
            {
                if (_imageStatus != value)
                {
                    _imageStatus = value;
                    OnImageStatusChanged(this, new StatusChangedEventArgs(_imageStatus));
                }
            }
        }

        public double BatteryStrengthPercentage
        {
            get
            {
                if (ComDevice == null)
                {
                    return double.NaN;
                }
                if (ComDevice.BatteryStrength == "")
                    return double.NaN;
                return Convert.ToDouble(ComDevice.BatteryStrength);
            }
        }

        public string ConnectedClient => ComDevice?.Client;

        /// <summary>
        /// Initialised with an empty lambda so the setter can raise it without a null check.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnImageStatusChanged = (d, f) => { };

        /// <summary>
        /// Empty when the device is not found; every HTTP method below builds its URL from this
        /// value.
        /// </summary>
        public string PritenorIpAddress => ComDevice?.PATIPAddress ?? string.Empty;

        /// <summary>
        /// Repeats the ComDevice lookup inline. A sensor serial of "-1" is reported as charging,
        /// and HasSensor treats the same value as no sensor.
        /// </summary>
        public bool IsCharging
        {
            get
            {
                var manager = CreatePritenorDeviceManager();
                PritenorServiceLib.IPritenorDevice device = manager?.FindDevice(DeviceUUID) as PritenorServiceLib.IPritenorDevice;

                if (device != null && device.SensorSerial == "-1")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Reads SensorSerial twice, which means two COM lookups. Example: "-1" gives false, and an
        /// empty string or a missing device also gives false.
        /// </summary>
        public bool HasSensor => !string.IsNullOrEmpty(SensorSerial) && SensorSerial != "-1";


        /// <summary>
        /// When the device is not paired or not found, returns true without touching the sensor.
        /// InitializeSensor or UninitializeSensor returning 0 means success. On success the new
        /// readiness is recorded and a fresh status is requested at once and sent through the same
        /// update path as callbacks.
        /// </summary>
        public bool EnableExposureReadiness(bool bEnable)
        {
            if (IsInitialized && ComDevice != null)
            {
                Log.Info($"Setting sensor exposure readiness to {bEnable}");

                int result = bEnable
                    ? ComDevice.InitializeSensor()
                    : ComDevice.UninitializeSensor();

                if (result == 0)
                {
                    // Must be set before the status update below, because the NoImage/ExpReady
                    // branch reads ExposureReadiness to choose between ReadyForExposure and
                    // Waiting.
                    ExposureReadiness = bEnable;
                    Log.Info($"Exposure Readiness successfully updated to {bEnable}");
                    // Ensure Status is up to date to avoid race condition and
                    // repeated sensor states on callback SYNERGY-56764
                    result = ComDevice.RequestStatus(out string pritenorStatus);
                    // A deserialization failure here is only logged and leaves ImageStatus and
                    // _lastStatus as they were; ExposureReadiness has already been changed.
                    try
                    {
                        var deviceStatus = PritenorSerialization.DeserializeDeviceStatusInformation(pritenorStatus);
                        UpdateImageStatusFromPritenorStatus(deviceStatus);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error while trying to deserialize DeviceStatusInformation XML data", e);
                    }
                }
                else
                {
                    Log.Error($"An error occurred trying to change exposure readiness result: {result}");
                }

                // On the success path, result now holds the RequestStatus code, so a non-zero
                // status request returns false even though readiness has already switched.
                return result == 0;
            }

            // Not paired or not found is reported as success.
            return true;
        }

        public bool ExposureReadiness { get; private set; }

        /// <summary>
        /// Checks, in this order: a cache hit on matching serial, a sleeping unit (returns null),
        /// an unpaired unit (returns partial info), and finally a COM read whose result is cached.
        /// Example: after a sensor swap the serial no longer matches, so the device is queried
        /// again and the cache is replaced.
        /// </summary>
        public SensorInformation ReadSensorInformation()
        {
            Log.InfoFormat("ReadSensorInformation with pritenorUuid: {0}.", DeviceUUID);
            // The cache check comes before the sleep check, so cached data is still returned while
            // the unit sleeps. OnDisconnected does not clear the cache.
            if (_sensorInformation != null && SensorSerial == _sensorInformation.PermanentInfo.SerialNumberAscii)
            {
                Log.DebugFormat("Using cached SensorInformation for sensor serial {0}", SensorSerial);
                return _sensorInformation;
            }

            if (IsPatSleeping)
            {
                Log.Warn("PAT is in low power mode, skipping ReadSensorInformation");
                return null;
            }

            if (!IsInitialized)
            {
                Log.Debug("Using partial SensorInformation for sensor serial " + SensorSerial);
                // Partial info is not stored in _sensorInformation, so the first call after
                // pairing still queries the device.
                return PopulateSensorInformation();
            }

            // Matches the concrete COM class; any other implementation of the interface falls
            // through and returns null.
            if (ComDevice is PritenorServiceLib.PritenorDevice device)
            {
                var resultCode = device.ReadSensorInfo(out string sensorInfoXml);
                Log.InfoFormat("Pritenor Com Device's ReadSensorInfo returned: {0}", resultCode);
                if (resultCode == 0)
                {
                    try
                    {
                        var deserialized = PritenorSerialization.DeserializeSensorInformation(sensorInfoXml);
                        _sensorInformation = deserialized;
                        return deserialized;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Exception while getting SensorInfo from Pritenor Device.", e);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike ReadSensorInformation, the pairing check here comes before the sleep check, and
        /// nothing is cached. The parameters are serialized and sent through COM, where a result
        /// code of 0 means success.
        /// </summary>
        public bool WriteParameters(PritenorParamInfo pritenorParamInfo)
        {
            Log.InfoFormat("WriteParameters with pritenorUuid: {0}.", DeviceUUID);

            if (!IsInitialized)
            {
                Log.Warn("Cannot write parameters - not Initialized yet");
                return false;
            }

            if (IsPatSleeping)
            {
                Log.Warn("PAT is in low power mode, skipping WriteParameters");
                return false;
            }

            var comDevice = ComDevice as PritenorServiceLib.PritenorDevice;
            if (comDevice != null)
            {
                var pritenorParameters = PritenorSerialization.Serialize(pritenorParamInfo);
                var resultCode = comDevice.WriteParameters(pritenorParameters);
                return resultCode == 0;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the unit is unpaired, sleeping or not found, or when the reply cannot
        /// be deserialized.
        /// </summary>
        public PritenorParamInfo ReadParameters()
        {
            Log.InfoFormat("ReadParameters with pritenorUuid: {0}.", DeviceUUID);

            if (!IsInitialized)
            {
                Log.Warn("Cannot read parameters - not Initialized yet");
                return null;
            }

            if (IsPatSleeping)
            {
                Log.Warn("PAT is in low power mode, skipping ReadParameters");
                return null;
            }

            if (ComDevice is PritenorServiceLib.PritenorDevice comDevice)
            {
                // The COM result code is discarded; a failed read shows up only if the returned
                // XML cannot be deserialized.
                comDevice.ReadParameters(out string xml);

                try
                {
                    return PritenorSerialization.DeserializePritenorParamInfo(xml);
                }
                catch (Exception)
                {
                    Log.Error("Error during PritenorDeviceReadParameters(), returning null");
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Paired to us returns true, not found returns false, and anything else defers to
        /// IsInUseByAnyClient.
        /// </summary>
        public bool IsDeviceInUse()
        {
            var manager = CreatePritenorDeviceManager();

            PritenorServiceLib.IPritenorDevice device = manager?.FindDevice(DeviceUUID) as PritenorServiceLib.IPritenorDevice;

            if (device?.IsPairedToUs ?? false)
            {
                return true;
            }

            if (device == null)
            {
                return false;
            }

            return device.IsInUseByAnyClient;
        }

        /// <summary>
        /// The UUID argument is used only for logging; the reset applies to this instance
        /// regardless of its value.
        /// </summary>
        public void OnDisconnected(string pritenorUuid)
        {
            Log.Info("Device " + pritenorUuid + " was disconnected.");
            // The Image Status must always be reset to 'Waiting'
            // to get into a defined state after a disconnect
            ImageStatus = ImageStatus.Waiting;
            ExposureReadiness = false;
            // With no status stored, IsPatSleeping is false, so the next sensor or parameter call
            // is not skipped for sleep.
            _lastStatus = null;
        }

        /// <summary>
        /// Both requests go through ReadTextFromUrl, so a failed trigger is only logged and the
        /// result file is still read. The result is returned with newlines and tabs removed, or
        /// null if it could not be read.
        /// </summary>
        public string InterfaceConnection()
        {
            Log.InfoFormat("InterfaceConnection for pritenor device address: {0}", PritenorIpAddress);

            string url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsFpga);

            /**
             * API don't have a return value for InterfaceConnection.
             * Workflow:
             * Execute InterfaceConnection API to trigger Fpga for full data transfer. This API won't give details on data transfer result.
             * Execute API to Result ("files/pattern_result"). This gives the details of Payloads transfered for Fpga
             * 
             * **/
            ReadTextFromUrl(url);

            // The trigger request has returned by this point, since ReadTextFromUrl is
            // synchronous.
            url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsResult);

            string response = ReadTextFromUrl(url);

            if (!string.IsNullOrEmpty(response))
            {
                response = response.Replace("\n", "").Replace("\t", "");
                /**
                * Sample Result for Interface test via FPGA.
                * "payloads_all/payloads_complete/payloads_good/make_screenshot/prepare_if_test/pattern_found/crc_checks_ok=2/2/2/1/true/true/true";
                * Interpretation of Result:
                * payloads_all: 2 // Total payloads to be transferred
                * payloads_complete: 2 // Total payloads that are complete in all bytes of data
                * payloads_good: 2 // Total payloads passed the CRC checks
                * make_screenshot: 1 // Screenshot taken of remote display for cross verification
                * prepare_if_test: true // Complete transfer test of all data
                * pattern_found: true // Accurate data transfer
                * crc_checks_ok: true // 
                * 
                * Ideal condition wil be where all the the results match
                * Minmum Result: payloads_all: 2 | payloads_complete: 2 | payloads_Good: 2
                * 
                **/
            }
            return response;
        }

        /// <summary>
        /// Blocks on Result, so failures surface as an AggregateException. GetAsync buffers the
        /// content by default, so the returned message stays readable after the client is disposed.
        /// </summary>
        public HttpResponseMessage CleanupSpeedTest()
        {
            var url = CreateUrl(PritenorIpAddress, PritenorCleanupSpeedTestUrl);
            using (var httpClient = new HttpClient())
            {
                var httpResult = httpClient.GetAsync(url);
                return httpResult.Result;
            }
        }

        /// <summary>
        /// Same trigger-then-read pattern as InterfaceConnection, but uses the SENSOR variant of
        /// the trigger.
        /// </summary>
        public string InterfaceToSensorConnection()
        {
            Log.InfoFormat("InterfaceToSensorConnection for pritenor device address: {0}", PritenorIpAddress);

            string url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsSensor);

            /**
             * API don't have a return value for InterfaceToSensorConnection.
             * Workflow:
             * Execute InterfaceToSensorConnection API to trigger Sensor for full data transfer. This API won't give details on data transfer result.
             * Execute API to Result ("files/pattern_result"). This gives the details of Payloads transfered
             * 
             * **/
            ReadTextFromUrl(url);

            url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsResult);

            string response = ReadTextFromUrl(url);

            /**
             * Sample Result for Interface test via Sensor. "response": "2/2/2/1/false/true/false/2";
             * Interpretation of Result:
             * payloads_all: 2 // Total payloads to be transferred
             * payloads_complete: 2 // Total payloads that are complete in all bytes of data
             * payloads_good: 2 // Total payloads passed the CRC checks
             * make_screenshot: 1 // Screenshot taken of remote display for cross verification
             * prepare_if_test: true // Complete transfer test of all data
             * pattern_found: true // Accurate data transfer
             * crc_checks_ok: true // 
             * 
             * Ideal condition wil be where all the the results match
             * Minmum Result: payloads_all: 2 | payloads_complete: 2 | payloads_Good: 2
             * 
             **/
            if (!string.IsNullOrEmpty(response))
            {
                // Newlines and tabs are removed so the slash-separated values come back as one
                // line.
                response = response.Replace("\n", "").Replace("\t", "");
            }
            return response;
        }

        /// <summary>
        /// Same pattern again, using the trigger script with no query string.
        /// </summary>
        public string SensorConnection()
        {
            Log.InfoFormat("SensorConnection for pritenor device address: {0}", PritenorIpAddress);
            string url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsExternTrigger);

            /**
            * API don't have a return value for SensorConnection.
            * Workflow:
            * Execute SensorConnection API to trigger the data transfer. This API won't give details on data transfer result.
            * Execute API to Result ("files/pattern_result"). This gives the details of Payloads transfered
            * 
            * **/
            ReadTextFromUrl(url);

            url = CreateUrl(PritenorIpAddress, PritenorInterfaceDiagnosticsResult);

            string response = ReadTextFromUrl(url);

            if (!string.IsNullOrEmpty(response))
            {
                response = response.Replace("\n", "").Replace("\t", "");
            }
            return response;
        }

        /// <summary>
        /// Converts the status XML reply to a JSON string with Newtonsoft's SerializeXmlNode.
        /// Returns null when there is no reply; malformed XML throws an XmlException to the caller.
        /// </summary>
        public string SensorDiagnostics()
        {
            Log.InfoFormat("SensorDiagnostics for pritenor device address: {0}", PritenorIpAddress);
            string url = CreateUrl(PritenorIpAddress, PritenorSensorDiagnostics);
            string response = ReadTextFromUrl(url);
            if (!string.IsNullOrEmpty(response))
            {
                var doc = new XmlDocument();
                doc.LoadXml(response);
                return JsonConvert.SerializeXmlNode(doc);
            }

            return null;
        }

        /// <summary>
        /// Expects well-formed XML containing at least one PRE element. Newlines and tabs are
        /// removed before parsing, and the first PRE element's text is returned trimmed. Otherwise
        /// the method throws.
        /// </summary>
        public string GetDeviceFirmwareVersion()
        {
            string url = CreateUrl(PritenorIpAddress, PritenorFirmwareVersionUrl);
            string response = ReadTextFromUrl(url);

            if (!string.IsNullOrEmpty(response))
            {
                response = response.Replace("\n", "").Replace("\t", "");
                var doc = new XmlDocument();
                doc.LoadXml(response);
                return doc.GetElementsByTagName("PRE")[0].InnerText.Trim();
            }

            return null;
        }

        /// <summary>
        /// Keeps only the text before the first '/', trimmed; for example, PRE text "A / B" yields
        /// "A". Text without a '/' is returned whole.
        /// </summary>
        public string GetDeviceFpgaVersion()
        {
            string url = CreateUrl(PritenorIpAddress, PritenorFpgaVersionUrl);
            string response = ReadTextFromUrl(url);

            if (!string.IsNullOrEmpty(response))
            {
                response = response.Replace("\n", "").Replace("\t", "");
                var doc = new XmlDocument();
                doc.LoadXml(response);
                return doc.GetElementsByTagName("PRE")[0].InnerText.Split(new[] { '/' }).FirstOrDefault()?.Trim();
            }

            return null;
        }

        /// <summary>
        /// Unlike the two methods above, the reply is not stripped of newlines and tabs first; only
        /// the extracted text is trimmed.
        /// </summary>
        public string GetSensorVersion()
        {
            string url = CreateUrl(PritenorIpAddress, PritenorSensorVersion);
            string response = ReadTextFromUrl(url);

            if (!string.IsNullOrEmpty(response))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);
                return doc.GetElementsByTagName("PRE")[0].InnerText.Trim();
            }

            return null;
        }

        /// <summary>
        /// Builds a document of the form &lt;ConfigurationSettings&gt;&lt;Category
        /// name="General"&gt;&lt;Setting
        /// name="PatName"&gt;…&lt;/Setting&gt;&lt;/Category&gt;&lt;Category
        /// name="Monitor"&gt;&lt;Setting
        /// name="PowerTimeout"&gt;…&lt;/Setting&gt;&lt;/Category&gt;…&lt;/ConfigurationSettings&gt;.
        /// SleepTimeout and BypassSleepTimeout each get their own additional Monitor category, so
        /// the document holds three Monitor categories with one setting each. The document is
        /// POSTed, and the reply body is returned on HTTP 200.
        /// </summary>
        public string SavePritenorSettings(PritenorSettings settings)
        {
            string url = CreateUrl(PritenorIpAddress, PritenorSettingsUpdateUrl);

            XmlDocument doc = new XmlDocument();

            XmlElement root = doc.CreateElement(string.Empty, "ConfigurationSettings", string.Empty);
            doc.AppendChild(root);

            XmlElement categoryGeneral = doc.CreateElement(string.Empty, "Category", string.Empty);
            categoryGeneral.SetAttribute("name", "General");
            XmlElement settingsGeneral = doc.CreateElement(string.Empty, "Setting", string.Empty);
            settingsGeneral.SetAttribute("name", "PatName");
            // Text nodes are escaped when OuterXml is written, so characters such as & or < in the
            // friendly name stay valid XML.
            XmlText patNameText = doc.CreateTextNode(settings.DeviceFriendlyName);
            settingsGeneral.AppendChild(patNameText);
            categoryGeneral.AppendChild(settingsGeneral);
            root.AppendChild(categoryGeneral);

            XmlElement categoryMonitorTimeout = doc.CreateElement(string.Empty, "Category", string.Empty);
            categoryMonitorTimeout.SetAttribute("name", "Monitor");
            XmlElement settingsTimeout = doc.CreateElement(string.Empty, "Setting", string.Empty);
            settingsTimeout.SetAttribute("name", "PowerTimeout");
            XmlText deviceTimeoutText = doc.CreateTextNode(settings.DevicePowerTimeout);
            settingsTimeout.AppendChild(deviceTimeoutText);
            categoryMonitorTimeout.AppendChild(settingsTimeout);
            root.AppendChild(categoryMonitorTimeout);

            XmlElement sleepCategoryMonitorTimeout = doc.CreateElement(string.Empty, "Category", string.Empty);
            sleepCategoryMonitorTimeout.SetAttribute("name", "Monitor");
            XmlElement settingsTimeoutSleepMode = doc.CreateElement(string.Empty, "Setting", string.Empty);
            settingsTimeoutSleepMode.SetAttribute("name", "SleepTimeout");
            XmlText sleepModeDeviceTimeoutText = doc.CreateTextNode(settings.SleepTimeout);
            settingsTimeoutSleepMode.AppendChild(sleepModeDeviceTimeoutText);
            sleepCategoryMonitorTimeout.AppendChild(settingsTimeoutSleepMode);
            root.AppendChild(sleepCategoryMonitorTimeout);

            XmlElement sleepCategoryWmEnableDisable = doc.CreateElement(string.Empty, "Category", string.Empty);
            sleepCategoryWmEnableDisable.SetAttribute("name", "Monitor");
            XmlElement settingsEnableDisableSleepMode = doc.CreateElement(string.Empty, "Setting", string.Empty);
            settingsEnableDisableSleepMode.SetAttribute("name", "BypassSleepTimeout");
            XmlText sleepModeEnableDisableText = doc.CreateTextNode(settings.BypassSleepTimeout);
            settingsEnableDisableSleepMode.AppendChild(sleepModeEnableDisableText);
            sleepCategoryWmEnableDisable.AppendChild(settingsEnableDisableSleepMode);
            root.AppendChild(sleepCategoryWmEnableDisable);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Encoding.ASCII replaces any non-ASCII character, for example in the friendly name,
            // with '?'.
            var data = Encoding.ASCII.GetBytes(doc.OuterXml);
            request.Method = "POST";
            request.ContentType = "text/plain";
            var stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            // GetResponse throws WebException on error status codes, so the null return below is
            // reached only for success codes other than 200.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (var sreader = new StreamReader(response.GetResponseStream()))
                    {
                        return sreader.ReadToEnd();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no reply, an empty string when the reply is not valid XML,
        /// and the settings as JSON otherwise, so callers can tell the cases apart.
        /// </summary>
        public string GetPritenorSettings()
        {
            string url = CreateUrl(PritenorIpAddress, PritenorGetSettingsUrl);
            string getResponse = ReadTextFromUrl(url);

            if (string.IsNullOrEmpty(getResponse))
            {
                Log.Error("Empty or null response from PAT. Unable to retrieve PritenorSettings");
                return null;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(getResponse);
                var deviceSettings = JsonConvert.SerializeXmlNode(doc);
                return deviceSettings;
            }
            catch
            {
                Log.Error("Failed to get PritenorSettings");
                return string.Empty;
            }
        }

        /// <summary>
        /// Blocks on the GET the same way as CleanupSpeedTest; nothing in this class enforces the
        /// order of the prepare, run and cleanup calls.
        /// </summary>
        public HttpResponseMessage PrepareSpeedtest()
        {
            var url = CreateUrl(PritenorIpAddress, PritenorPrepareSpeedTestUrl);
            using (var httpClient = new HttpClient())
            {
                var httpResult = httpClient.GetAsync(url);
                return httpResult.Result;
            }
        }

        /// <summary>
        /// Downloads the whole sample file and discards it, leaving any timing to the caller. The
        /// response is closed before it is returned, so only its status and headers remain usable.
        /// </summary>
        public WebResponse RunSpeedTest()
        {
            string url = CreateUrl(PritenorIpAddress, PritenorRunSpeedTestUrl);
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                var httpWebResponse = (HttpWebResponse)request.GetResponse();
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream responseStream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream))
                        {
                            streamReader.ReadToEnd();
                        }
                    }
                }
                // Closing here releases the connection even when the status was not OK.
                httpWebResponse.Close();
                return httpWebResponse;
            }
            catch (WebException exception)
            {
                // Every failure is rethrown as a plain Exception carrying only the original
                // message.
                throw new Exception(exception.Message);
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
        }

        #endregion IPritenorDevice Members

        #region IDisposable Members

        /// <summary>
        /// Dispose(false) does not check the flag, so the finalizer path also releases the COM
        /// object.
        /// </summary>
        ~PritenorDevice()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // The Dispose(bool disposing) method does the actual work of
        // freeing resources
        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing. _disposed is set even if the release threw, so a failed
            // release is never retried.
            if (!_disposed)
            {
                if (_pritenorComDevice != null)
                {
                    try
                    {
                        Marshal.FinalReleaseComObject(_pritenorComDevice);
                        _pritenorComDevice = null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception while disposing COM obj.", ex);
                    }
                }
                _disposed = true;
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Resolves the COM class by its fixed CLSID, or the managed coclass of the service's interop
        /// assembly when one is beside the exe, and activates a new instance on every call; the
        /// instance is not released here. Any failure is logged and yields null, which is why
        /// every caller uses ?. on the result.
        /// </summary>
        private static PritenorServiceLib.PritenorDeviceManager CreatePritenorDeviceManager()
        {
            PritenorServiceLib.PritenorDeviceManager manager = null;
            try
            {
                Type mgrType = Type.GetType("PritenorServiceLib.PritenorDeviceManagerClass, PritenorServiceLib")
                    ?? Marshal.GetTypeFromCLSID(new Guid("4F7B26BB-752D-426F-B5FE-E4A79390FC9B"));
                manager = (PritenorServiceLib.PritenorDeviceManager)Activator.CreateInstance(mgrType);
            }
            catch (Exception ex)
            {
                Log.Error("CreatePritenorDeviceManager creating COM server instance failed with exeption.", ex);
            }

            return manager;
        }
        /// <summary>
        /// Only the serial is filled in. The three sections are empty objects rather than null, so
        /// callers can reach PermanentInfo.SerialNumberAscii without null checks.
        /// </summary>
        private SensorInformation PopulateSensorInformation()
        {
            var sensorInfo = new SensorInformation();
            sensorInfo.PermanentInfo = new SynergyPermanentInfo();
            sensorInfo.VariableInfo = new SynergyVariableInfo();
            sensorInfo.ConfigurationInfo = new SynergyConfigurationInfo();
            sensorInfo.PermanentInfo.SerialNumberAscii = SensorSerial;
            
            return sensorInfo;
        }

        /// <summary>
        /// Entry point for status XML pushed by the device. A payload that fails to deserialize is
        /// logged and leaves both ImageStatus and _lastStatus unchanged.
        /// </summary>
        private void OnPritenorDeviceStatus(string statusXml)
        {
            Log.Debug("OnPritenorDeviceStatus received for device " + DeviceUUID);
            try
            {
                var pritenorStatus = PritenorSerialization.DeserializeDeviceStatusInformation(statusXml);
                UpdateImageStatusFromPritenorStatus(pritenorStatus);
            }
            catch (Exception e)
            {
                Log.Error("Exception while trying to deserialize DeviceStatusInformation XML data", e);
            }
        }

        /// <summary>
        /// Decides the status in this order: a null status gives NoHardware; DeviceOff gives
        /// NoHardware and uninitializes; a sensor problem gives SensorError; low battery gives
        /// BatteryLow; then lost-image recovery; then the DataReady switch. Combinations that no
        /// branch matches leave ImageStatus unchanged. Example: ImageAvailable during Transfer
        /// gives DataTransfer, and the next ImageRead status gives ImageAvailable.
        /// </summary>
        private void UpdateImageStatusFromPritenorStatus(DeviceStatus pritenorStatus)
        {
            // Stored before the null check, so a null status also clears _lastStatus and makes
            // IsPatSleeping false.
            _lastStatus = pritenorStatus;
            if (pritenorStatus == null)
            {
                Log.Error("UpdateImageStatusFromPritenorStatus - Null device status supplied");
                ImageStatus = ImageStatus.NoHardware;
                return;
            }

            Log.Info($"UpdateImageStatusFromPritenorStatus " +
                $"DeviceState : {pritenorStatus.DeviceState}, " +
                $"DataReady : {pritenorStatus.DataReady}, " +
                $"SensorState: {pritenorStatus.SensorState}, " +
                $"PowerStatus: {pritenorStatus.PowerStatus}");

            // According to Pritenor: When device is powered off and connected to ethernet, the device state will be "DeviceOff"
            if (pritenorStatus.DeviceState == DeviceStateEnum.DeviceOff)
            {
                Log.Debug("UpdateImageStatusFromPritenorStatus - PAT was turned off, Uninitializing and setting NoHardware status.");
                ImageStatus = ImageStatus.NoHardware;
                // The status is set before Uninitialize runs, so listeners see NoHardware first.
                Uninitialize();
                return;
            }

            // Status must take sensor errors into account beyond just the device error codes, since they're more reliable
            if ((string.IsNullOrEmpty(pritenorStatus.SensorSerial) && pritenorStatus.SensorState == SensorStateEnum.NotInitialized) ||
                pritenorStatus.SensorState == SensorStateEnum.NotPresent ||
                pritenorStatus.SensorState == SensorStateEnum.Unknown ||
                pritenorStatus.SensorErrorCode == SensorErrorCodeEnum.NotPaired)
            {
                // NotInitialized counts as an error only when the serial is empty; NotPresent,
                // Unknown and NotPaired count whatever the serial.
                ImageStatus = ImageStatus.SensorError;
            }
            // Check battery level before reporting other status
            else if (BatteryStrengthPercentage < 0)
            {
                // Performs a fresh COM lookup. NaN < 0 is false, so a missing device or empty
                // battery value never yields BatteryLow.
                ImageStatus = ImageStatus.BatteryLow;
            }
            // SYNERGY-18240 It's incorrectly reporting there is no image, because it is still in the
            // ImageRead cycle. Handle case where _isImageLost is set (likely due to media removed event),
            // but we are now back in the Image Read cycle and the PAT is still paired with us
            else if (pritenorStatus.DeviceState == DeviceStateEnum.ImageRead && _isImageLost && IsInitialized)
            {
                Log.Debug("UpdateImageStatusFromPritenorStatus - Recovering from lost image, setting ImageAvailable");
                // All three conditions must hold: the ImageRead state, the lost-image flag, and
                // pairing to us.
                ImageStatus = ImageStatus.ImageAvailable;
            }
            else
            {
                // Check for specific sensor states
                switch (pritenorStatus.DataReady)
                {
                    case DataReadyEnum.NoImage:
                        // Image could be waiting, but user disabled Exposure Readiness. We should report this, to avoid repeated exposures
                        if (pritenorStatus.DeviceState == DeviceStateEnum.ImageRead &&
                            pritenorStatus.SensorState == SensorStateEnum.ExpReady)
                        {
                            // Example: ExpReady with readiness on gives ReadyForExposure; with
                            // readiness off it gives Waiting.
                            ImageStatus = ExposureReadiness ? ImageStatus.ReadyForExposure : ImageStatus.Waiting;
                        }
                        // Normal ready state, waiting to expose
                        else if (pritenorStatus.DeviceState == DeviceStateEnum.ImageRead &&
                                 pritenorStatus.SensorState == SensorStateEnum.Idle)
                        {
                            ImageStatus = ImageStatus.Waiting;
                        }
                        // This seems to be reported when exposing in QuickDDE, where the device presents "initializing" state
                        // while expose is occuring, so report that the exposure is in progress
                        else if (pritenorStatus.DeviceState == DeviceStateEnum.Transfer ||
                                 pritenorStatus.SensorState == SensorStateEnum.Exposing)
                        {
                            // NoImage combinations matching none of these three branches keep the
                            // previous status.
                            ImageStatus = ImageStatus.Exposing;
                        }
                        break;
                    case DataReadyEnum.ImageAvailable:
                        // At this point, image processing is completed, but Transfer cycle is still occurring to load our
                        // Device Status. We can report that image is available already, otherwise the data transfer.
                        if (pritenorStatus.DeviceState == DeviceStateEnum.ImageRead)
                        {
                            ImageStatus = ImageStatus.ImageAvailable;
                        }
                        else
                        {
                            // Any device state other than ImageRead, such as Transfer, is reported
                            // as DataTransfer.
                            ImageStatus = ImageStatus.DataTransfer;
                        }
                        break;
                    case DataReadyEnum.WaitingForImage:
                        // Image is processing, but no image ready yet. After transfer, it will report ImageAvailable
                        if (pritenorStatus.DeviceState == DeviceStateEnum.ImageRead)
                        {
                            // Outside ImageRead this case leaves the status as it was; DataReady
                            // values with no case also change nothing.
                            ImageStatus = ImageStatus.ReadyForExposure;
                        }
                        break;
                }
            }

            Log.Info($"UpdateImageStatusFromPritenorStatus - ImageStatus was updated to {ImageStatus}");
        }

        /// <summary>
        /// Performs a GET and decodes the body as UTF-8 unless a byte order mark says otherwise.
        /// Any failure, including an unreachable host or bad URL, is logged by message only and
        /// returns null, which every caller treats as no reply.
        /// </summary>
        private string ReadTextFromUrl(string url)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    using (var stream = webClient.OpenRead(url))
                    using (var textReader = new StreamReader(stream, Encoding.UTF8, true))
                    {
                        return textReader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return null;
            }
        }

        private string CreateUrl(string endPointUrl, string apiUrl)
        {
            return "http://" + endPointUrl + "/" + apiUrl;
        }
    }
}
