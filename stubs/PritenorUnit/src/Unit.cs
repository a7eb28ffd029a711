// Stand-in for a WiFi unit's web server: the unit's state and its answer to each path (see Program.cs).
using System.Linq;
using System.Xml.Linq;

namespace PritenorUnit
{
    public class Unit
    {
        public const string FirmwareVersion = "1.0.0";
        public const string FpgaVersion = "1.0";
        public const string SensorVersion = "1.0";

        private const int SampleSize = 1024 * 1024;

        private readonly object _lock = new object();

        private readonly XElement _settings = new XElement("ConfigurationSettings",
            new XElement("Category", new XAttribute("name", "General"), Setting("PatName", "PAT")),
            new XElement("Category", new XAttribute("name", "Monitor"),
                Setting("PowerTimeout", "30"), Setting("SleepTimeout", "10"), Setting("BypassSleepTimeout", "0")));

        private string _patternResult;
        private byte[] _sample;

        /// <summary>The body of the answer (a string or bytes), or null for 404.</summary>
        public object Answer(string method, string path, string query, string body)
        {
            lock (_lock)
            {
                switch (method + " " + path)
                {
                    case "GET cgi-bin/getversion.cgi":
                        return Pre(FirmwareVersion);
                    case "GET cgi-bin/getfpgaversion.cgi":
                        return Pre(FpgaVersion + " / " + FirmwareVersion);
                    case "GET cgi-bin/getsensorversion.cgi":
                        return Pre(SensorVersion);
                    case "GET cgi-bin/getsettings.cgi":
                        return _settings.ToString();
                    case "POST cgi-bin/changesettings.cgi":
                        return ChangeSettings(XElement.Parse(body));
                    case "GET cgi-bin/request_device_status.cgi":
                        return new XElement("DeviceStatus",
                            new XElement("DeviceState", "ImageRead"),
                            new XElement("DataReady", "NoImage"),
                            new XElement("SpeedTestPrepared", _sample != null)).ToString();
                    case "GET cgi-bin/prepare_datatests.cgi":
                        // Every payload of the test pattern arrives complete and good; the interface tests
                        // (FPGA, SENSOR) prepare the interface, the plain trigger does not.
                        var interfaceTest = query == "FPGA" || query == "SENSOR" ? "true" : "false";
                        _patternResult = "payloads_all/payloads_complete/payloads_good/make_screenshot/prepare_if_test/pattern_found/crc_checks_ok=\n"
                                         + $"\t2/2/2/1/{interfaceTest}/true/true\n";
                        return "OK";
                    case "GET files/pattern_result":
                        return _patternResult;
                    case "GET cgi-bin/prepare_speedtest.cgi":
                        _sample = Enumerable.Range(0, SampleSize).Select(i => (byte)i).ToArray();
                        return "OK";
                    case "GET sample.img":
                        return _sample;
                    case "GET cgi-bin/cleanup_speedtest.cgi":
                        _sample = null;
                        return "OK";
                    default:
                        return null;
                }
            }
        }

        /// <summary>Takes each posted setting into the category of that name holding it, else the first of that name.</summary>
        private string ChangeSettings(XElement posted)
        {
            foreach (var setting in posted.Elements("Category").Elements("Setting"))
            {
                var categoryName = (string)setting.Parent.Attribute("name");
                var name = (string)setting.Attribute("name");
                var categories = _settings.Elements("Category").Where(c => (string)c.Attribute("name") == categoryName).ToList();
                var existing = categories.Elements("Setting").FirstOrDefault(s => (string)s.Attribute("name") == name);
                if (existing != null)
                {
                    existing.Value = setting.Value;
                }
                else if (categories.Count > 0)
                {
                    categories[0].Add(Setting(name, setting.Value));
                }
                else
                {
                    _settings.Add(new XElement("Category", new XAttribute("name", categoryName), Setting(name, setting.Value)));
                }
            }

            return _settings.ToString();
        }

        private static XElement Setting(string name, string value) => new XElement("Setting", new XAttribute("name", name), value);

        private static string Pre(string text) => $"<HTML><BODY><PRE>\n\t{text}\n</PRE></BODY></HTML>";
    }
}
