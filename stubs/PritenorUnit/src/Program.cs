// Stand-in for a WiFi unit's web server: the cgi-bin paths and files the plugin calls, answered over HTTP on
// 127.0.0.1 from the unit's own state. It keeps the settings posted to changesettings.cgi (getsettings.cgi
// returns them), serves its firmware, FPGA and sensor versions and its status, writes files/pattern_result
// when a data test is triggered (prepare_datatests.cgi, ?FPGA, ?SENSOR), and holds sample.img between
// prepare_speedtest.cgi and cleanup_speedtest.cgi. It stops at the end of standard input or on Ctrl+C.
//
//   mono PritenorUnit.exe [--port PORT]     (default 8081)
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace PritenorUnit
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var index = Array.IndexOf(args, "--port");
            var port = index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 8081;
            var unit = new Unit();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() => Serve(listener, unit)) { IsBackground = true }.Start();
            Console.WriteLine($"Pritenor unit listening on http://127.0.0.1:{port}/");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stop.Set();
            }) { IsBackground = true }.Start();
            stop.Wait();
            listener.Stop();
        }

        private static void Serve(HttpListener listener, Unit unit)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }

                var request = context.Request;
                var body = request.HasEntityBody
                    ? new System.IO.StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd()
                    : null;
                var answer = unit.Answer(request.HttpMethod, request.Url.AbsolutePath.TrimStart('/'), request.Url.Query.TrimStart('?'), body);
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {(answer == null ? 404 : 200)}");
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = answer is byte[] ? "application/octet-stream" : "text/html";
                var bytes = answer as byte[] ?? Encoding.UTF8.GetBytes(answer as string ?? string.Empty);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
