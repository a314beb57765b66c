using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using KMSCC;

namespace Tests.KMSCC
{
    /// <summary>Runs the KMS stand-in as its README command does, on a free loopback port.</summary>
    public sealed class KmsStandInProcess : IDisposable
    {
        public const string Key = "host-key-1";
        public const string User = "user@mail.example.com";
        public int Port { get; } = TempDir.FreePort();
        public string Folder { get; }
        public Process Process { get; }

        public KmsStandInProcess(string folder = null)
        {
            Folder = folder ?? TempDir.Create();
            var exe = TempDir.Bin("KmsStandIn.exe");
            Process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {Port} --key {Key} --folder \"{Folder}\" --user {User} --min-version 3")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            Process.StandardOutput.ReadLine();
        }

        public static int Notify(int port, string message)
        {
            var exe = TempDir.Bin("KmsStandIn.exe");
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --notify {port} \"{message}\"") { UseShellExecute = false });
            p.WaitForExit(20000);
            return p.ExitCode;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill();
        }
    }
}
