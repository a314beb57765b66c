using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    public static class TempDir
    {
        public static string Create()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bl-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static readonly Lazy<string> ApplicationData = new Lazy<string>(() =>
        {
            var folder = Create();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return folder;
        });

        /// <summary>
        /// Points this process's application-data folder (Mono's is XDG_CONFIG_HOME) at a new folder,
        /// so that the session and settings the programs keep there leave the user's own alone.
        /// </summary>
        public static void IsolateApplicationData() => _ = ApplicationData.Value;

        /// <summary>A file beside the test assembly, such as a program built with it.</summary>
        public static string Bin(string name) => Path.Combine(Path.GetDirectoryName(typeof(TempDir).Assembly.Location), name);

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>An HTTP server on 127.0.0.1 that answers each request with the handler's text.</summary>
    public sealed class LoopbackHttp : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string Url { get; }

        public LoopbackHttp(Func<HttpListenerContext, string> handler)
        {
            Url = "http://127.0.0.1:" + TempDir.FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var ctx = _listener.GetContext();
                        var body = Encoding.UTF8.GetBytes(handler(ctx) ?? "");
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();
    }
}
