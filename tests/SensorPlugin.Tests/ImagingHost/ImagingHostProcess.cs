using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SensorPlugin.Tests.ImagingHost
{
    /// <summary>
    /// Test classes that start the imaging host stand-in join this collection: it listens on a fixed port, so
    /// they run one after another.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ImagingHostCollection
    {
        public const string Name = "ImagingHost";
    }

    /// <summary>
    /// Runs stubs/ImagingHost (built by the same configuration as the tests) on loopback with the certificates
    /// of scripts/make-certificates.sh, and stops it by closing its standard input.
    /// </summary>
    public class ImagingHostProcess : IDisposable
    {
        public const string BaseUrl = "https://localhost:42931/evvovik/gbe/817bb19c-95cb-40f3-9501-b7baa1d35cc5/v6/";

        private readonly Process _process;

        public ImagingHostProcess() : this(string.Empty)
        {
        }

        protected ImagingHostProcess(string arguments)
        {
            // The tests run from tests/SensorPlugin.Tests/bin/<Configuration>/net48.
            var output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var exe = Path.Combine(output.FullName, "..", "..", "..", "..", "..", "stubs", "ImagingHost", "bin", output.Parent.Name, "net48", "ImagingHost.exe");
            var listening = new TaskCompletionSource<bool>();
            _process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                },
                EnableRaisingEvents = true
            };
            _process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    Output.Enqueue(e.Data);
                }

                if (e.Data?.StartsWith("Imaging host listening") == true)
                {
                    listening.TrySetResult(true);
                }
            };
            _process.Exited += (sender, e) => listening.TrySetResult(false);
            _process.Start();
            _process.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || !listening.Task.Result)
            {
                Dispose();
                throw new InvalidOperationException($"The imaging host stand-in {exe} did not start listening.");
            }
        }

        /// <summary>The lines the host wrote, one per request answered ("METHOD path -> status").</summary>
        public ConcurrentQueue<string> Output { get; } = new ConcurrentQueue<string>();

        public void Dispose()
        {
            if (!_process.HasExited)
            {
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
