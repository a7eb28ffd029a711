/*
 * Starts the PritenorUnit stub as a separate mono process on a loopback port and waits until it
 * reports that it listens, so tests can connect to it. Disposing closes its standard input and
 * kills it if it has not exited within ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SensorPlugin.Tests.Service;

namespace SensorPlugin.Tests.WiFi
{
    /// <summary>
    /// Runs stubs/PritenorUnit (built by the same configuration as the tests) on a free loopback port, and stops it
    /// by closing its standard input.
    /// </summary>
    public sealed class PritenorUnitProcess : IDisposable
    {
        private readonly Process _process;

        public PritenorUnitProcess()
        {
            // Binding to port 0 lets the system choose a free port, and the listener is stopped at
            // once so the stub can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // For a base directory such as .../bin/Debug/net48/, trimming the separator and taking
            // the parent gives .../bin/Debug, whose name Debug selects the matching stub build.
            var configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
            var exe = Path.Combine(ServiceProcess.RepositoryRoot, "stubs", "PritenorUnit", "bin", configuration, "net48", "PritenorUnit.exe");
            var listening = new TaskCompletionSource<bool>();
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" --port {Port}") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true },
                EnableRaisingEvents = true
            };
            // Only the first output line decides, because TrySetResult ignores later lines, and an
            // exit before any output sets false.
            _process.OutputDataReceived += (sender, e) => listening.TrySetResult(e.Data?.StartsWith("Pritenor unit listening") == true);
            _process.Exited += (sender, e) => listening.TrySetResult(false);
            _process.Start();
            _process.BeginOutputReadLine();
            // Thirty seconds without output, or a first line other than the listening message,
            // disposes the process and fails the start.
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || !listening.Task.Result)
            {
                Dispose();
                throw new InvalidOperationException($"The unit stand-in {exe} did not start listening.");
            }
        }

        public int Port { get; }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Closing standard input asks the stub to stop, and Kill follows only if it is
                // still running after ten seconds.
                _process.StandardInput.Close();
                if (!_process.WaitForExit(10000))
                {
                    _process.Kill();
                }
            }

            _process.Dispose();
        }
    }
}
