// Stand-in for the framework's System.Management (WMI), which throws NotImplementedException under Mono: only
// the ManagementObject members the plugin calls. The one object it reads, the operating system singleton
// "Win32_OperatingSystem=@", takes its SerialNumber from the machine id that identifies this installation.
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        private readonly string _path;

        public ManagementObject(string path)
        {
            _path = path;
        }

        public object this[string propertyName]
        {
            get
            {
                if (_path == "Win32_OperatingSystem=@" && propertyName == "SerialNumber")
                {
                    foreach (var file in MachineIdFiles)
                    {
                        if (File.Exists(file))
                        {
                            return File.ReadAllText(file).Trim();
                        }
                    }

                    return Environment.MachineName;
                }

                throw new NotSupportedException($"The stand-in has no property {propertyName} of {_path}.");
            }
        }
    }
}
