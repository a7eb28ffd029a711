/*
 * Declares the configuration operations: connection and diagnostic checks, version queries and
 * settings save and load all return strings, and a speed test is split into prepare, run and
 * cleanup calls.
 */
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;

using System.Net.Http;
using System.Net;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts
{
    public interface IPritenorConfiguration
    {
        string InterfaceConnection();

        string InterfaceToSensorConnection();

        string SensorConnection();

        string SensorDiagnostics();

        string GetDeviceFirmwareVersion();

        string GetSensorVersion();

        string SavePritenorSettings(PritenorSettings settings);
        string GetPritenorSettings();

        /// <summary>
        /// Prepare and cleanup return HttpResponseMessage, but the run step returns the older
        /// WebResponse type, so callers handle two response APIs.
        /// </summary>
        HttpResponseMessage PrepareSpeedtest();
        WebResponse RunSpeedTest();
        HttpResponseMessage CleanupSpeedTest();
    }
}
