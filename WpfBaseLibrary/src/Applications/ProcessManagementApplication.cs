using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace WpfBaseLibrary.Applications
{
    /// <summary>
    /// An application that runs once per user and can end other processes.
    /// </summary>
    public class ProcessManagementApplication : Application
    {
        private Mutex _singleInstance;

        /// <summary>
        /// Ends this application when another instance of it already runs.
        /// </summary>
        public void RunningSingleInstance()
        {
            _singleInstance = new Mutex(true, "WpfBaseLibrary." + Process.GetCurrentProcess().ProcessName, out var created);
            if (!created)
                Environment.Exit(0);
        }

        /// <summary>
        /// Ends every process of that name; one that can't be ended is skipped.
        /// </summary>
        public void ProcessKill(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                    // already gone or not ours
                }
            }
        }

        /// <summary>
        /// Ends the process with that id, waiting for its end when asked.
        /// </summary>
        public void ProcessKill(int processId, bool waitForExit)
        {
            var process = Process.GetProcessById(processId);
            process.Kill();
            if (waitForExit)
                process.WaitForExit();
        }
    }
}
