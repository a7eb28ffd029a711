/*
 * Records a SQL server's version string and whether it runs remotely.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class SqlServerInfo
    {
        public bool IsRemote { get; set; }
        public string Version { get; set; }
    }
}
