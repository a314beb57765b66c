/*
 * Starts the KIS executable and a Java agent run from KISAgent.jar, and relaunches them when they
 * exit unexpectedly. Start attaches Exited handlers to both processes. Each handler waits, ignores
 * certain exit codes, then calls m_exitCatch, which restarts through ContextMenus.Start so the
 * tray menu and icon stay in step. Stop turns off Exited events before killing, and the PAUSE flag
 * set by ContextMenus.Stop makes m_exitCatch skip revival. A per-run revive counter caps restarts.
 * KIS crashes are also counted in values under HKCU\Software\BelsaLor.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using KMSCC;
using Microsoft.Win32;
using Process = System.Diagnostics.Process;

namespace fenlania
{
    /// <summary>
    /// 자동부활 작업을 수행함
    /// </summary>
    public class AutoRevive
    {
        /// <summary>
        /// Program overwrites this with the first command-line argument when one is given.
        /// </summary>
        private string __ROUTERSERVER__ = "router.searchhub.example";

        public string ROUTERSERVER
        {
            get { return __ROUTERSERVER__; }
            set { __ROUTERSERVER__ = value; }
        }

        /// <summary>
        /// Filled in by the constructor under the 32-bit Program Files folder chosen by
        /// m_programX86.
        /// </summary>
        private string __PATH_KIS__ = "";
        private string __PATH_KISAGENT__ = "";
        private string __PATH_WORKING_AGENT__ = "";
        private string __PATH_BELSALOR__ = "";
        private string __PATH_WORKING_BELSALOR__ = "";
        /// <summary>
        /// Process names without ".exe", matched case-insensitively by m_killProcess.
        /// </summary>
        private string __PROCESSNAME_FILEWATCHER__ = "FileWatcher";
        private string __PROCESSNAME_KIS__ = "KIS";
        private string __PROCESSNAME_KISAGENT__ = "KISAgent";
        private string __PROCESSNAME_FILTER__ = "belsalor_txfd";
        private string __PROCESSNAME_BELSALOR__ = "BelsaLor";

        /// <summary>
        /// Resolved against Application.StartupPath, not against the agent working directory.
        /// </summary>
        private string __JARNAME_KISAGENT = "KISAgent.jar";

        /// <summary>
        /// Holds the lTicks value of the last revive. It starts at 0, so the first revive never
        /// waits.
        /// </summary>
        private long m_lReviveTime; //마지막 부활 시간. 부활 시점이 짧으면 부하가 크므로 5초 지연됨
        private bool m_bPause; //Stop명령에 의한 process kill에 의한 자동부활 실행을 하지 않기 위하여 true로 설정.
        //폭발방지를 위한 부활 제한 방편
        private int m_nCountRevive;
        /// <summary>
        /// Once m_nCountRevive passes this value, m_exitCatch stops everything through the menu
        /// instead of reviving again.
        /// </summary>
        private int LIMIT_REVIVECOUNT = 50;
        /// <summary>
        /// Stop uses these objects only to switch off their Exited events before killing by name.
        /// </summary>
        Process m_processKIS;
        Process m_processKISAgent;
        private ContextMenus m_contextMenu;
        private ProcessIcon m_processIcon;
        /// <summary>
        /// While true, m_exitCatch returns without reviving. ContextMenus.Stop sets it for the
        /// duration of a stop.
        /// </summary>
        public bool PAUSE
        {
            get { return m_bPause; }
            set { m_bPause = value; }
        }

        ///////////////////////////////////////////////////
        //외부에서 사용
        internal ProcessIcon ProcessIcon
        {
            get { return m_processIcon; }
            set { m_processIcon = value; }
        }
        ///////////////////////////////////////////////////
        //외부에서 사용
        internal ContextMenus ContextMenu
        {
            get { return m_contextMenu; }
            set { m_contextMenu = value; }
        }

        /// <summary>
        /// All five paths are built before the registry is touched. If the Program Files variable
        /// is unset, the paths begin with a bare backslash.
        /// </summary>
        public AutoRevive()
        {
            __PATH_KIS__ = m_programX86() + "\\BelsaLor\\GarviliaInternalSearch\\KIS.exe";
            __PATH_KISAGENT__ = m_programX86() + "\\BelsaLor\\GarviliaInternalSearch\\KISAgent.exe";
            __PATH_WORKING_AGENT__ = m_programX86() + "\\BelsaLor\\GarviliaInternalSearch";
            __PATH_BELSALOR__ = m_programX86() + "\\BelsaLor\\BelsaLor.exe";
            __PATH_WORKING_BELSALOR__ = m_programX86() + "\\BelsaLor";

            // Creates the crash counters under HKCU\Software\BelsaLor if any is missing, so
            // later reads find all five values.
            m_initCrashRegistry();
        }

        /// <summary>
        /// Stop runs first so the Exited handlers are off before the old processes die.
        /// </summary>
        public void Restart()
        {
            Stop();
            Start(true, true);
        }

        /// <summary>
        /// Each part kills any existing instance first, so one copy at most is started by this
        /// method. A missing KIS.exe throws. Callers such as ContextMenus.Create and the exit
        /// handlers catch that and show the Confirm dialog.
        /// </summary>
        public void Start(bool bKIS, bool bKISAgent)
        {
            if (bKIS)
            {
                m_processKIS = null;
                m_killProcess(__PROCESSNAME_KIS__);

                if (!File.Exists(__PATH_KIS__))
                {
                    throw new Exception();
                }

                m_processKIS = new Process();
                m_processKIS.StartInfo.FileName = __PATH_KIS__;
                m_processKIS.StartInfo.WorkingDirectory = __PATH_WORKING_AGENT__;
                m_processKIS.StartInfo.CreateNoWindow = true;
                m_processKIS.StartInfo.UseShellExecute = false;
                m_processKIS.EnableRaisingEvents = true;
                // With no SynchronizingObject, Process raises Exited on a thread-pool thread. That
                // is why ContextMenus marshals its menu updates.
                m_processKIS.Exited += new EventHandler(ExitCatchforKIS);
                m_processKIS.Start();
            }

            if (bKIS && bKISAgent)
            { 
                // Gives KIS five seconds before the agent starts, but only when both are started
                // together.
                System.Threading.Thread.Sleep(5000);
            }

            if (bKISAgent)
            {
                m_processKISAgent = null;

                BelsaLorJavaProcessKill();

                m_processKISAgent = new Process();

                m_processKISAgent.StartInfo.FileName = GetJavaPath();
                m_processKISAgent.StartInfo.WorkingDirectory = __PATH_WORKING_AGENT__;
                // The quotes keep a startup path with spaces as one argument. The result is like
                // -Dfile.encoding=UTF8 -jar "C:\App\KISAgent.jar" service.
                string strPath = string.Format("\"{0}\\{1}\"", Application.StartupPath, __JARNAME_KISAGENT);
                m_processKISAgent.StartInfo.Arguments =
                    string.Format("-Dfile.encoding=UTF8 -jar {0} service", strPath);
                m_processKISAgent.StartInfo.CreateNoWindow = true;
                m_processKISAgent.StartInfo.UseShellExecute = false;
                m_processKISAgent.EnableRaisingEvents = true;
                m_processKISAgent.Exited += new EventHandler(ExitCatchforKISAgent);
                m_processKISAgent.Start();

                // Records the java process id in the registry after a successful start.
                WriteJavaProcessId(m_processKISAgent.Id);
            }
        }

        /// <summary>
        /// Events are disabled before each kill so the deaths do not trigger revival. The filter
        /// and FileWatcher processes are killed along with KIS.
        /// </summary>
        public void Stop()
        {
            if (m_processKIS != null)
            {
                m_processKIS.EnableRaisingEvents = false;
            }
            m_killProcess(__PROCESSNAME_FILTER__);
            m_killProcess(__PROCESSNAME_FILEWATCHER__);
            m_killProcess(__PROCESSNAME_KIS__);

            if (m_processKISAgent != null)
            {
                m_processKISAgent.EnableRaisingEvents = false;
            }

            BelsaLorJavaProcessKill();
        }

        /// <summary>
        /// Launches the main application without waiting and keeps no reference to it.
        /// </summary>
        public void RunBelsaLor()
        {
            Process proc = new Process();
            proc.StartInfo.FileName = __PATH_BELSALOR__;
            proc.StartInfo.WorkingDirectory = __PATH_WORKING_BELSALOR__;
            proc.Start();
        }

        /// <summary>
        /// Kills the same processes as Stop, plus the main application, and does not change Exited
        /// event settings.
        /// </summary>
        public void KillProcessBelsaLor()
        {
            m_killProcess(__PROCESSNAME_FILTER__);
            m_killProcess(__PROCESSNAME_FILEWATCHER__);
            m_killProcess(__PROCESSNAME_KIS__);
            BelsaLorJavaProcessKill();
            m_killProcess(__PROCESSNAME_BELSALOR__);
        }

        /// <summary>
        /// Scans every process. An exception on one process, such as one that already exited, is
        /// swallowed so the loop goes on.
        /// </summary>
        private void m_killProcess(string strProcessName)
        {
            foreach (var proc in System.Diagnostics.Process.GetProcesses())
            {
                try
                {
                    if (proc.ProcessName.Equals(strProcessName, StringComparison.OrdinalIgnoreCase))
                    {
                        proc.Kill();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns true only when at least one process named KIS and one named KISAgent are
        /// running.
        /// </summary>
        public bool m_isProcessRunning()
        {
            Process[] plist = Process.GetProcessesByName(__PROCESSNAME_KIS__);
            if (plist.Length == 0)
            {
                return false;
            }

            plist = Process.GetProcessesByName(__PROCESSNAME_KISAGENT__);
            if (plist.Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// After a two-second wait, exit codes -2 and 1073807364 end the handler with no revive. -2
        /// is also the code Program exits with when the session ends. Otherwise only KIS is
        /// restarted and the crash counters are updated. Any exception, including a failed restart
        /// or a bad registry value, opens the Confirm dialog.
        /// </summary>
        public void ExitCatchforKIS(Object sender, EventArgs e)
        {
            // Check the exit code

            System.Threading.Thread.Sleep(2000);

            if (((Process)sender).ExitCode == -2 || ((Process)sender).ExitCode == 1073807364)
            {
                return;
            }

            try
            {
                m_exitCatch(true, false);

                m_setCrashCount();
            }
            catch
            {
                m_contextMenu.Confirm();
            }
        }

        /// <summary>
        /// Same flow as the KIS handler, but only -2 is skipped and no crash count is written.
        /// </summary>
        public void ExitCatchforKISAgent(Object sender, EventArgs e)
        {
            // Check the exit code
            System.Threading.Thread.Sleep(2000);
            if (((Process)sender).ExitCode == -2)
            {
                return;
            }

            try
            {
                m_exitCatch(false, true);
            }
            catch
            {
                m_contextMenu.Confirm();
            }
        }

        /// <summary>
        /// The counter is incremented before the check, so the 51st call stops everything. The
        /// counter resets only when a menu exists to stop.
        /// </summary>
        public void m_exitCatch(bool bKIS, bool bKISAgent)
        {
            if (m_bPause)
            {
                return;
            }

            //폭발방지를 위한 부활 제한 방편
            if (++m_nCountRevive > LIMIT_REVIVECOUNT)
            {
                if (m_contextMenu != null)
                {
                    m_contextMenu.Stop();
                    m_nCountRevive = 0;
                }
                return;
            }

            DateTime DT = DateTime.Now;
            // This is whole seconds plus a fixed offset. Only differences are used, so the offset
            // cancels. For example, exits at t and t+3 give a difference of 3, which is under 5,
            // so the second revive sleeps five seconds.
            long lTicks = DT.Ticks / TimeSpan.TicksPerSecond + 62125920000;

            if ((lTicks - m_lReviveTime) < 5)
            {
                System.Threading.Thread.Sleep(5000);
            }

            if (m_contextMenu != null)
            {
                m_contextMenu.Start(bKIS, bKISAgent);
            }

            m_lReviveTime = lTicks;
        }

        /// <summary>
        /// A 64-bit process (IntPtr.Size 8) or a 32-bit process on a 64-bit OS, which has
        /// PROCESSOR_ARCHITEW6432 set, gets ProgramFiles(x86).
        /// </summary>
        private string m_programX86()
        {
            // Is this an 64-bit OS?
            if (8 == IntPtr.Size ||
                (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                // 64-bit -> Return the location of "Program Files (x86)"
                return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            else
            {
                // 32-bit -> Return the location of "Program Files"
                return System.Environment.GetEnvironmentVariable("ProgramFiles");
            }
        }

        /// <summary>
        /// A crash within CrachInterval seconds of the last revive increments CrashCount, and a
        /// later crash resets it to 0. CrashTotalCount and LastRevivedTime are updated every time.
        /// For example, with the default 1200 and a last revive 600 seconds ago, CrashCount goes
        /// from 3 to 4.
        /// </summary>
        private void m_setCrashCount()
        {
            m_initCrashRegistry();

            DateTime now = DateTime.Now;

            using RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            using RegistryKey key = software.OpenSubKey("BelsaLor", true);

            int crashcount = (int)key.GetValue("CrashCount", 0);
            int crashtotalcount = (int)key.GetValue("CrashTotalCount", 0);
            int maxcrashcount = (int)key.GetValue("MaxCrashCount", 0);
            // The value name is spelled "CrachInterval" here and in m_initCrashRegistry, and the
            // two must match.
            int crashinterval = (int)key.GetValue("CrachInterval", 0);

            string lastRevivedTime = (string)key.GetValue("LastRevivedTime", "");
            // An empty or "0" value becomes the 1970 stamp, so the next crash falls outside the
            // interval and resets CrashCount.
            if (lastRevivedTime.Equals("") || lastRevivedTime.Equals("0"))
            {
                lastRevivedTime = "19700101000000";
            }

            // A value not in yyyyMMddHHmmss form throws here. The exception reaches the catch in
            // ExitCatchforKIS.
            DateTime lastrevivedtime = DateTime.ParseExact(lastRevivedTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

            if ((now - lastrevivedtime).TotalSeconds <= crashinterval)
            {
                key.SetValue("CrashCount", ++crashcount, RegistryValueKind.DWord);
            }
            else
            {
                key.SetValue("CrashCount", 0, RegistryValueKind.DWord);
            }

            key.SetValue("CrashTotalCount", ++crashtotalcount, RegistryValueKind.DWord);
            key.SetValue("LastRevivedTime", now.ToString("yyyyMMddHHmmss"), RegistryValueKind.String);

            key.Close();
        }

        /// <summary>
        /// If any one of the five values is missing, all five are rewritten with defaults. This
        /// also resets counts that already existed.
        /// </summary>
        private void m_initCrashRegistry()
        {
            using RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true);
            using RegistryKey key = software.OpenSubKey("BelsaLor", true);

            if (key.GetValue("CrashCount") == null ||
                key.GetValue("MaxCrashCount") == null ||
                key.GetValue("CrachInterval") == null ||
                key.GetValue("LastRevivedTime") == null ||
                key.GetValue("CrashTotalCount") == null)
            {
                key.SetValue("CrashCount", 0, RegistryValueKind.DWord);
                key.SetValue("MaxCrashCount", 20, RegistryValueKind.DWord);
                key.SetValue("CrashTotalCount", 0, RegistryValueKind.DWord);
                key.SetValue("CrachInterval", 1200, RegistryValueKind.DWord);
                key.SetValue("LastRevivedTime", "19700101000000", RegistryValueKind.String);
            }

            key.Close();
        }

        /// <summary>
        /// Tries the 32-bit JRE, then the 64-bit JRE, then the 32-bit JDK, then the 64-bit JDK. It
        /// returns null when none yields an existing java.exe.
        /// </summary>
        private string GetJavaPath()
        {
            string path = GetJavaPathFromRegistry(RegistryView.Registry32, "SOFTWARE\\JavaSoft\\Java Runtime Environment");

            if (path != null) return path;

            path = GetJavaPathFromRegistry(RegistryView.Registry64, "SOFTWARE\\JavaSoft\\Java Runtime Environment");

            if (path != null) return path;

            path = GetJavaPathFromRegistry(RegistryView.Registry32, "SOFTWARE\\JavaSoft\\Java Development Kit");

            if (path != null) return path;

            path = GetJavaPathFromRegistry(RegistryView.Registry64, "SOFTWARE\\JavaSoft\\Java Development Kit");

            return path;
        }

        /// <summary>
        /// Any missing key or value, or an unparsable version, ends in the catch and returns null.
        /// </summary>
        private string GetJavaPathFromRegistry(RegistryView osType, string regPath)
        {
            try
            {
                using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, osType);
                using RegistryKey jreKey = localKey.OpenSubKey(regPath);
                // CurrentVersion goes through double and back to text, so the subkey name is the
                // number as the registry writes it in every culture, e.g. "1.8".
                double version = Convert.ToDouble(jreKey.GetValue("CurrentVersion").ToString(), CultureInfo.InvariantCulture);
                using RegistryKey versionKey = jreKey.OpenSubKey(version.ToString(CultureInfo.InvariantCulture));
                string javaHome = versionKey.GetValue("JavaHome").ToString();
                // For example, JavaHome C:\Java\jre gives C:\Java\jre\bin\java.exe, which is
                // returned only if the file exists.
                string javaExe = string.Format("{0}\\bin\\{1}", javaHome, "java.exe");

                return File.Exists(javaExe) ? javaExe : null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the id as a string value named JavaProcess. Failures are printed to the console
        /// and never thrown.
        /// </summary>
        private void WriteJavaProcessId(int id)
        {
            try
            {
                using (RegistryKey localKey = Registry.CurrentUser.OpenSubKey(@"Software\BelsaLor\", true))
                {
                    localKey.SetValue("JavaProcess", id.ToString(), RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Stops the agent through KMSClient.KillTransaction rather than by process name. Errors
        /// are printed, so Stop still completes when the call fails.
        /// </summary>
        public static void BelsaLorJavaProcessKill()
        {
            try
            {
                KMSClient client = new KMSClient("127.0.0.1", 50020);
                client.KillTransaction();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
