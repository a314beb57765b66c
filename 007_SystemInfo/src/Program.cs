/*
 * Reports one system reading, or performs one BelsaLor agent action, chosen by the first
 * command-line argument, and hands the result back as the process exit code. Main parses that
 * argument into InfoKind through ToEnum, runs one handler, and maps a bad argument to -2 and any
 * other escaped exception to -100. The CPU and memory handlers return a rounded percentage, and
 * power returns 1 or 0. The kill action returns 1 when it completes, and the key action returns 0
 * when it completes.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using SystemInfo.Exceptions;

namespace SystemInfo
{
    /// <summary>
    /// The member names are the accepted argument values, matched without regard to case, so "cpu"
    /// and "CPU" both select Cpu.
    /// </summary>
    public enum InfoKind { Cpu, Mem, Power, AgentKill, LocalKey };

    internal static class Program
    {
        /// <summary>
        /// Both codes are negative, so they stay distinct from the 0 to 100 percentages and the 0
        /// or 1 results that handlers return.
        /// </summary>
        public const int ErrorInvalidInfoKind = -2;
        public const int ErrorNotHandling = -100;

        private static int Main(string[] args)
        {
            // A missing argument is treated as an invalid kind and never reaches the parser.
            if (args == null || args.Length == 0) return ErrorInvalidInfoKind;

            try
            {
                // Enum.Parse also accepts digits, so "2" selects Power, while an undefined number
                // such as "9" parses without error, falls to the default branch and gives -100.
                var kind = args[0].ToEnum<InfoKind>();
                switch (kind)
                {
                    case InfoKind.Cpu:
                        return GetCpuUsage();
                    case InfoKind.Mem:
                        return GetMemoryUsage();
                    case InfoKind.Power:
                        return GetPowerStatus();
                    case InfoKind.AgentKill:
                        return AllBelsaLorProcessKill();
                    case InfoKind.LocalKey:
                        return SetLocalKey();
                    default:
                        return ErrorNotHandling;
                }
            }
            catch (InvalidInfoKindException) { return ErrorInvalidInfoKind; }
            catch (Exception) { return ErrorNotHandling; }
        }

        /// <summary>
        /// Any parse failure, including null or empty input, is rethrown as
        /// InvalidInfoKindException so Main can tell a bad argument apart from a handler failure.
        /// </summary>
        public static T ToEnum<T>(this string value)
        {
            try
            {
                return (T)Enum.Parse(typeof(T), value, true);
            }
            catch (Exception)
            {
                throw new InvalidInfoKindException();
            }
        }

        private static int GetCpuUsage()
        {
            var cpuCounter = new PerformanceCounter
            {
                CategoryName = "Processor",
                CounterName = "% Processor Time",
                InstanceName = "_Total"
            };

            // The first read of this rate counter has no earlier sample and returns 0, so it only
            // primes the counter; the read after the one-second pause is the average over that
            // second.
            cpuCounter.NextValue();
            Thread.Sleep(1000);
            // Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
            var percentProcessorTime = Convert.ToInt32(cpuCounter.NextValue());
            Console.WriteLine("Cpu Usage : {0}%", percentProcessorTime);
            return percentProcessorTime;
        }

        private static int GetMemoryUsage()
        {
            var searcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");

            // Both values are in kilobytes; if the query returns no rows, FirstOrDefault yields
            // null, the next line throws, and Main returns -100.
            var result = searcher.Get()
                .Cast<ManagementObject>()
                .Select(mo => new
                {
                    FreePhysicalMemory = Double.Parse(mo["FreePhysicalMemory"].ToString()),
                    TotalVisibleMemorySize = Double.Parse(mo["TotalVisibleMemorySize"].ToString())
                }).FirstOrDefault();

            // For example, a total of 16,000,000 KB with 4,000,000 KB free gives 12,000,000 /
            // 16,000,000 * 100 = 75.
            var percentUsed = Convert.ToInt32((result.TotalVisibleMemorySize - result.FreePhysicalMemory) / result.TotalVisibleMemorySize * 100);
            Console.WriteLine("Memory Usage : {0}%", percentUsed);
            return percentUsed;
        }

        private static int GetPowerStatus()
        {
            NativeMethods.SetThreadExecutionState(NativeMethods.ES_CONTINUOUS | NativeMethods.ES_SYSTEM_REQUIRED | NativeMethods.ES_AWAYMODE_REQUIRED);
            var powerStatus = SystemInformation.PowerStatus.PowerLineStatus;
            Console.WriteLine("Power Status : {0}", powerStatus);
            // Only AC power maps to 1; Offline and Unknown both return 0.
            switch (powerStatus)
            {
                case PowerLineStatus.Online:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The Java process is killed first, then each named process; both helpers catch their own
        /// exceptions, so one failed kill is printed and the rest still run.
        /// </summary>
        private static int AllBelsaLorProcessKill()
        {
            try
            {
                BelsaLorJavaProcessKill();
                ProcessKill(ProcessConstants.ProcessNameBelsaLor);
                ProcessKill(ProcessConstants.ProcessNameBelsaLorEngine);
                ProcessKill(ProcessConstants.ProcessNameKis);
                ProcessKill(ProcessConstants.ProcessNameTxfd);
                ProcessKill(ProcessConstants.ProcessNameFileWatcher);
                ProcessKill(ProcessConstants.ProcessNameOutlook);
            }
            catch
            {
                return 0;
            }

            return 1;
        }

        public static void BelsaLorJavaProcessKill()
        {
            try
            {
                // A missing Software key makes the chained OpenSubKey throw, which is caught
                // below; BelsaLor is opened writable so the stored id can be deleted.
                var registryKey = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("BelsaLor", true);

                if (registryKey == null) return;
                // Convert.ToInt32 accepts the stored id whether it is held as a number or as a
                // numeric string.
                var jvmId = registryKey.GetValue("JavaProcess");

                if (jvmId == null) return;
                var javaProcess = Process.GetProcessById(Convert.ToInt32(jvmId));

                javaProcess.Kill();

                // The value is deleted only after a successful kill; if the process is gone,
                // GetProcessById throws and the value stays in place for the next run.
                registryKey.DeleteValue("JavaProcess");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// When nothing matches, the array is empty and nothing happens; an exception from one Kill
        /// ends the loop and leaves later matches running.
        /// </summary>
        public static void ProcessKill(string processName)
        {
            try
            {
                // 실행중인 프로그램을 확인해서.
                var found = Process.GetProcessesByName(processName);

                // 실행중이면
                foreach (var p in found)
                {
                    // 프로그램을 종료하고
                    p.Kill();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static int SetLocalKey()
        {
            // A fresh GUID is made on every call but is stored only when no LocalKey exists yet,
            // so the first stored value is the one reused afterwards.
            var generatedKey = Guid.NewGuid().ToString();

            // OpenSubKey does not create keys, so a missing BelsaLor key goes to the null branch,
            // while a missing Software key throws and Main returns -100.
            var registryKey = Registry.CurrentUser.OpenSubKey("Software", true).OpenSubKey("BelsaLor", true);
            if (registryKey != null)
            {
                var existConfKey = (string)registryKey.GetValue("LocalKey");
                // An existing key is kept, and it is the key printed.
                if (existConfKey != null) generatedKey = existConfKey;
                else registryKey.SetValue("LocalKey", generatedKey);
                Console.WriteLine("[" + generatedKey + "]");
            }
            else { Console.WriteLine("registry null"); }

            // Returns 0 whether the key was stored, reused or not found, so callers learn the
            // outcome only from the console.
            return 0;
        }
    }
}
