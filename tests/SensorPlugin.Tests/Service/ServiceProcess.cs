/*
 * Runs the built service executable under mono from a private temp copy of its build output. The
 * constructor copies the folder, picks a loopback port and writes it into the copied config as
 * HostUrl. Start launches the process, collects stdout and stderr into one locked buffer, and
 * blocks until "Listening on" appears. EnvironmentVariables are applied only in Start, so they
 * must be set before calling it. Client builds HttpClients with Basic credentials for that port;
 * Stop ends the process through its standard input; Dispose stops it and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SensorPlugin.Tests.Service
{
    /// <summary>
    /// The built service exe, copied to a folder of its own, started with mono on a free loopback port, and stopped
    /// through the end of its standard input.
    /// </summary>
    public class ServiceProcess : IDisposable
    {
        public const string ExeName = "Evvovik.Melretra.SidexisPlugin.WebApiService.exe";
        private Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public ServiceProcess()
        {
            // GUID format "N" is 32 hex digits without dashes, so each instance gets its own
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "service-" + Guid.NewGuid().ToString("N"));
            // Copies from
            // <root>/Evvovik.Melretra.SidexisPlugin.WebApiService/bin/<configuration>/net48.
            CopyFolder(Path.Combine(RepositoryRoot, "Evvovik.Melretra.SidexisPlugin.WebApiService", "bin", BuildConfiguration, "net48"), Folder);
            Port = FreePort();
            // The port is written into the copied config, so the service listens where Client
            // points.
            SetAppSetting("HostUrl", $"http://localhost:{Port}/");
        }

        public string Folder { get; }

        /// <summary>Environment variables the service is started with, besides MONO_IOMAP.</summary>
        public IDictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

        public int Port { get; }

        /// <summary>
        /// Locked because the output event handlers append from other threads.
        /// </summary>
        public string Output { get { lock (_output) return _output.ToString(); } }

        public static string RepositoryRoot
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test's base directory until a folder holds SensorPlugin.sln;
                // if none does, GetDirectoryName reaches null and Path.Combine throws.
                while (!File.Exists(Path.Combine(dir, "SensorPlugin.sln")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>
        /// From a base directory such as .../bin/Debug/net48/, the trailing separator is trimmed,
        /// the parent is .../bin/Debug, and its name "Debug" is the result.
        /// </summary>
        private static string BuildConfiguration =>
            Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));

        public void SetAppSetting(string key, string value)
        {
            var path = Path.Combine(Folder, ExeName + ".config");
            var doc = new XmlDocument();
            doc.Load(path);
            // Updates the add element with the matching key, or creates one under appSettings when
            // the key is missing.
            var add = (XmlElement)doc.SelectSingleNode($"configuration/appSettings/add[@key='{key}']");
            if (add == null)
            {
                add = doc.CreateElement("add");
                add.SetAttribute("key", key);
                doc.SelectSingleNode("configuration/appSettings").AppendChild(add);
            }
            add.SetAttribute("value", value);
            doc.Save(path);
        }

        public void Start()
        {
            // Clearing the buffer makes a restart wait for a new "Listening on" line.
            lock (_output) _output.Clear();
            var info = new ProcessStartInfo("mono", ExeName)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP is set first, so an entry in EnvironmentVariables with the same key
            // overrides it.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var variable in EnvironmentVariables)
                info.EnvironmentVariables[variable.Key] = variable.Value;
            _process = Process.Start(info);
            // The handlers are attached before BeginOutputReadLine, so reading starts only once
            // they can catch every line.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            // Waits at most 60 s; if the process exits or the time runs out, the exception carries
            // the output collected so far.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!Output.Contains("Listening on"))
            {
                if (_process.HasExited || DateTime.UtcNow > deadline)
                    throw new InvalidOperationException("The service did not start:\n" + Output);
                Thread.Sleep(100);
            }
        }

        /// <summary>Closes standard input, as a user's end of input, and waits for the process to end.</summary>
        public void Stop()
        {
            if (_process == null) return;
            _process.StandardInput.Close();
            // The process gets 30 s after standard input closes before it is killed.
            if (!_process.WaitForExit(30000))
                _process.Kill();
            // The untimed WaitForExit also waits for the asynchronous output handlers to finish.
            _process.WaitForExit();
            _process = null;
        }

        public HttpClient Client(string user = "acquisition", string apiKey = "local-acquisition-key")
        {
            var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{Port}/"), Timeout = TimeSpan.FromSeconds(30) };
            // With a null user, no Authorization header is sent.
            if (user != null)
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + apiKey)));
            return client;
        }

        public void Dispose()
        {
            Stop();
            // An IOException while deleting is ignored, so a busy file leaves the folder behind.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, and the listener is stopped so the
            // service can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void CopyFolder(string from, string to)
        {
            // Copies files and subfolders recursively; File.Copy without overwrite suits the
            // freshly created target.
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
