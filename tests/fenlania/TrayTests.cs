/*
 * Runs the tray program, referenced through the tray alias, inside the test process. The first
 * test copies KIS.exe into a temporary Program Files (x86) tree and sets the Java registry key. It
 * runs the menu on its own STA message loop and drives it through start, stop, restart, a killed
 * KIS being revived and counted, and exit. The second signs up with WasStandIn, registers a PC and
 * a phone, writes the session file and runs the scheduler's check once, expecting a push to the
 * phone.
 */
extern alias tray;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using tray::fenlania;
using tray::fenlania.Checker;
using tray::fenlania.Scheduler;
using KMSCC;
using Microsoft.Win32;
using Xunit;

namespace Tests.fenlania
{
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this is created before and disposed after
        /// every test.
        /// </summary>
        private readonly SavedRegistry _registry = new SavedRegistry();

        public void Dispose() => _registry.Dispose();

        /// <summary>
        /// Checks every 200 ms: with the 15000 default that is up to 75 checks, at 0 through 14800
        /// ms, and the last sleep is not followed by another check.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            for (var waited = 0; waited < timeoutMs; waited += 200)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            return false;
        }

        private static int KisCount() => Process.GetProcessesByName("KIS").Length;

        private static bool AgentAlive() => KMSClient.Ping("127.0.0.1", 50020, 1000);

        /// <summary>The install folder with the KIS stand-in, and Java pointing at the agent stand-in.</summary>
        private static void InstallStandIns()
        {
            var programFiles = TempDir.Create();
            var kisFolder = Path.Combine(programFiles, "BelsaLor", "GarviliaInternalSearch");
            Directory.CreateDirectory(kisFolder);
            File.Copy(TempDir.Bin("KIS.exe"), Path.Combine(kisFolder, "KIS.exe"));
            // Only this process's environment changes, so code in it that looks up Program Files
            // (x86) finds the copied KIS.exe.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
            Environment.SetEnvironmentVariable("KIS_AGENT_FOLDER", TempDir.Create());
            var javaHome = Path.GetFullPath(Path.Combine(TempDir.Bin(""), "..", "..", "..", "..", "stubs", "Java"));
            using (var jre = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\JavaSoft\Java Runtime Environment"))
            {
                jre.SetValue("CurrentVersion", "1.8");
                using (var version = jre.CreateSubKey("1.8")) version.SetValue("JavaHome", javaHome);
            }
            using (SavedRegistry.BelsaLorKey()) { }
        }

        [Fact]
        public void MenuStartsStopsRevivesAndExits()
        {
            InstallStandIns();
            // a culture whose decimal separator is a comma, as on many PCs
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            ContextMenus menu = null;
            // Signalled only after menu.Create returns, so the test thread never touches menu
            // before it is built.
            var created = new ManualResetEvent(false);
            // The tray's own message loop, as Program.Main runs it.
            var ui = new Thread(() =>
            {
                Program.ms_AutoRevive = new AutoRevive();
                Program.ms_AutoRevive.ProcessIcon = new ProcessIcon();
                menu = new ContextMenus();
                Program.ms_AutoRevive.ContextMenu = menu;
                menu.Create();
                created.Set();
                System.Windows.Forms.Application.Run();
            });
            // Windows Forms needs a single-threaded apartment, and this must be set before Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            try
            {
                Assert.True(created.WaitOne(20000));
                Assert.True(WaitFor(() => KisCount() == 1 && AgentAlive()), "started");
                // CheckJava is private, so it is reached by reflection and called on the singleton
                // with the 32-bit registry view and the key InstallStandIns wrote.
                var checkJava = typeof(JavaChecker).GetMethod("CheckJava", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(JavaChecker.JavaStatus.OK, checkJava.Invoke(JavaChecker.Instance, new object[] { RegistryView.Registry32, @"SOFTWARE\JavaSoft\Java Runtime Environment" }));
                // read through the path AutoRevive writes it by: Mono keeps each path's values apart until flushed
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\BelsaLor\")) Assert.NotNull(key.GetValue("JavaProcess"));

                // The click handlers are called directly from the test thread with a null sender.
                menu.Stop_Click(null, EventArgs.Empty);
                Assert.True(WaitFor(() => KisCount() == 0 && !AgentAlive()), "stopped");
                Assert.True(menu.itemStart.Enabled);

                menu.Start_Click(null, EventArgs.Empty);
                Assert.True(WaitFor(() => KisCount() == 1 && AgentAlive()), "started again");

                int crashes;
                // Read before the kill so the check below can expect exactly one more.
                using (var key = SavedRegistry.BelsaLorKey()) crashes = (int)key.GetValue("CrashTotalCount");
                var crashed = Process.GetProcessesByName("KIS").Single();
                crashed.Kill();
                // Comparing process ids keeps the killed process from passing for the revived one.
                Assert.True(WaitFor(() => Process.GetProcessesByName("KIS").Any(p => p.Id != crashed.Id)), "revived");
                Assert.True(WaitFor(() => { using (var key = SavedRegistry.BelsaLorKey()) return (int)key.GetValue("CrashTotalCount") == crashes + 1; }), "crash counted");

                // Exit: the tray's process ends with it, so nothing is revived afterwards
                Program.ms_AutoRevive.PAUSE = true;
                // PAUSE is set first so the processes ended here are not revived.
                Program.ms_AutoRevive.KillProcessBelsaLor();
                Assert.True(WaitFor(() => KisCount() == 0 && !AgentAlive()), "exited");
            }
            finally
            {
                // Reset so later tests on new threads do not inherit de-DE.
                CultureInfo.DefaultThreadCurrentCulture = null;
                Program.ms_AutoRevive.PAUSE = true;
                Program.ms_AutoRevive.Stop();
                System.Windows.Forms.Application.Exit();
                // the Exited handlers of the processes ended above wait 2 s before they look at PAUSE
                Thread.Sleep(3000);
            }
        }

        /// <summary>The session file as the client writes it at sign-in.</summary>
        private static void WriteSession(string apiKey)
        {
            // Must run before GetFolderPath so the application-data folder resolves under the
            // isolated temporary one.
            TempDir.IsolateApplicationData();
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelsaLor", "Common", "session.apikey");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var writer = new BinaryWriter(File.Create(file))) writer.Write(global::BelsaLor.FileUtil.EncryptDES(apiKey));
        }

        [Fact]
        public void SchedulerPushesThePcCountToMobilesThroughTheWas()
        {
            using (var was = new WasStandInProcess())
            {
                // Set before the check runs, since the push is expected to reach this WasStandIn.
                using (var key = SavedRegistry.BelsaLorKey()) key.SetValue("ServerDomain", was.Url);
                var apiKey = was.SignUp("tray@mail.example.com", "secret1");
                // device_kind 1 is sent for the PC, under the key KMSClient.GetDeviceKey returns,
                // and 11 for the phone.
                was.Post("device/register", apiKey, "device_key", KMSClient.GetDeviceKey(), "device_name", "pc", "device_kind", "1");
                was.Post("device/register", apiKey, "device_key", "phone-1", "device_name", "phone", "device_kind", "11");
                WriteSession(apiKey);

                // OnDoCheck is private, so it is called once through reflection on the singleton
                // instead of waiting for a scheduled run.
                typeof(NotificationScheduler).GetMethod("OnDoCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(NotificationScheduler.Instance, null);

                // One PC is registered, so the push to phone-1 is expected to read 1 PC(s).
                Assert.True(was.StandIn.Printed("push_send phone-1 notification 1 PC(s)"));
            }
        }
    }
}
