/*
 * Starts KmsStandIn.exe through StandIn with a port, key, folder, optional user and --min-version
 * 3. It exposes these so tests can place files in Folder and address the process by Port. Notify
 * runs the same executable once under mono in notify mode.
 */
using System;
using System.Diagnostics;

namespace Tests.KMSCC
{
    /// <summary>The KMS stand-in on a free loopback port, serving a new folder.</summary>
    public sealed class KmsStandInProcess : IDisposable
    {
        public const string Key = "host-key-1";
        public const string User = "user@mail.example.com";
        /// <summary>
        /// Picked when the object is created, before the process starts.
        /// </summary>
        public int Port { get; } = TempDir.FreePort();
        public string Folder { get; }
        public string HostKey { get; }
        private readonly StandIn _standIn;
        public Process Process => _standIn.Process;

        public KmsStandInProcess(string folder = null, string key = Key, string user = User)
        {
            Folder = folder ?? TempDir.Create();
            HostKey = key;
            // A null user drops the --user option entirely.
            var userOption = user == null ? "" : "--user " + user;
            _standIn = new StandIn("KmsStandIn.exe", $"--port {Port} --key {key} --folder \"{Folder}\" {userOption} --min-version 3");
        }

        public static int Notify(int port, string message)
        {
            var p = Process.Start(new ProcessStartInfo("mono", $"\"{TempDir.Bin("KmsStandIn.exe")}\" --notify {port} \"{message}\"") { UseShellExecute = false });
            // Waits at most 20 seconds, then returns the process exit code.
            p.WaitForExit(20000);
            return p.ExitCode;
        }

        public void Dispose() => _standIn.Dispose();
    }
}
