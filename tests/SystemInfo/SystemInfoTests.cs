/*
 * Runs the SystemInfo program's entry point in this AppDomain with one argument and checks its
 * exit code. For Mem and cpu the exit code carries the answer; for the other kinds console output
 * and registry effects are checked too. A SavedRegistry per test puts HKCU\Software\BelsaLor and
 * the Java keys back afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SystemInfo;
using Xunit;

namespace Tests.SystemInfo
{
    public class SystemInfoTests : IDisposable
    {
        private readonly SavedRegistry _registry = new SavedRegistry();

        public void Dispose() => _registry.Dispose();

        /// <summary>
        /// Returns the entry point's int return value.
        /// </summary>
        private static int Run(string arg) =>
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(InfoKind).Assembly.Location, new[] { arg });

        [Fact]
        public void MemAnswersTheShareOfMemoryInUse()
        {
            // Expected use is (MemTotal − MemAvailable) / MemTotal × 100 from /proc/meminfo, e.g.
            // 8000000 and 2000000 kB give 75, so 70 to 80 passes.
            var info = File.ReadAllLines("/proc/meminfo").ToDictionary(l => l.Split(':')[0], l => double.Parse(l.Split(':')[1].Trim().Split(' ')[0]));
            var expected = (info["MemTotal"] - info["MemAvailable"]) / info["MemTotal"] * 100;
            Assert.InRange(Run("Mem"), expected - 5, expected + 5);
        }

        [Fact]
        public void CpuAnswersAPercentage()
        {
            Assert.InRange(Run("cpu"), 0, 100);
        }

        [Fact]
        public void AgentKillEndsTheStoredJavaProcessAndForgetsIt()
        {
            // The id of a sleep 60 process is stored as JavaProcess.
            var java = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            using (var key = SavedRegistry.BelsaLorKey()) key.SetValue("JavaProcess", java.Id);

            // AgentKill must return 1, end that process within 5 seconds and remove the value.
            Assert.Equal(1, Run("AgentKill"));

            Assert.True(java.WaitForExit(5000));
            using (var key = SavedRegistry.BelsaLorKey()) Assert.Null(key.GetValue("JavaProcess"));
        }

        private static string Printed(string arg)
        {
            // Console output is swapped out and restored in finally even if the run fails; the run
            // must return 0.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Assert.Equal(0, Run(arg)); }
            finally { Console.SetOut(console); }
            return output.ToString().Trim();
        }

        [Fact]
        public void LocalKeyIsWrittenOnceKeptAndPrinted()
        {
            // The value is removed first so the first run must create it; a second run must print
            // and keep the same GUID in brackets.
            using (var key = SavedRegistry.BelsaLorKey()) key.DeleteValue("LocalKey", false);
            var printed = Printed("LocalKey");
            string first;
            using (var key = SavedRegistry.BelsaLorKey()) first = (string)key.GetValue("LocalKey");
            Assert.True(Guid.TryParse(first, out _));
            Assert.Equal("[" + first + "]", printed);
            Assert.Equal("[" + first + "]", Printed("LocalKey"));
            using (var key = SavedRegistry.BelsaLorKey()) Assert.Equal(first, key.GetValue("LocalKey"));
        }

        [Fact]
        public void AnUnknownKindIsRefused()
        {
            // "Disk" is not a known kind and must return -2.
            Assert.Equal(-2, Run("Disk"));
        }
    }
}
