/*
 * Describes a server installation by type, version string and host name, with separate integer
 * ports for app services, including two secured levels, and for data services.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class SidexisServerInfo
    {
        public SidexisInstallationType InstallationType { get; set; }
        public string Version { get; set; }
        public string HostName { get; set; }
        public int AppServicesPort { get; set; }
        public int SecuredAppServicesPort { get; set; }
        public int HighSecuredAppServicesPort { get; set; }
        public int DataServicesPort { get; set; }
        public int SecuredDataServicesPort { get; set; }
    }
}
