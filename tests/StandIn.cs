using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Tests
{
    /// <summary>Runs a stand-in program from stubs/ under mono, as its README command does.</summary>
    public sealed class StandIn : IDisposable
    {
        public Process Process { get; }
        private readonly List<string> _lines = new List<string>();

        public StandIn(string exe, string arguments)
        {
            Process = Process.Start(new ProcessStartInfo("mono", $"\"{TempDir.Bin(exe)}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Output arrives on another thread, so the list is locked here and in Printed; null
            // data marks the end of the stream.
            Process.OutputDataReceived += (s, e) => { lock (_lines) if (e.Data != null) _lines.Add(e.Data); };
            Process.BeginOutputReadLine();
            // Every line contains the empty text, so this waits up to 20 seconds for any first
            // line.
            Printed("", 20000);
        }

        /// <summary>Waits until the stand-in has printed a line that contains the text.</summary>
        public bool Printed(string text, int timeoutMs = 5000)
        {
            // Polls every 100 ms, so the default 5000 ms means at most 50 checks before giving up.
            for (var waited = 0; waited < timeoutMs; waited += 100)
            {
                lock (_lines) if (_lines.Exists(l => l.Contains(text))) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
        }
    }
}
