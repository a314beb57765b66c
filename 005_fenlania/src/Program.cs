/*
 * Entry point. It allows a single instance through a named mutex, then sets up AutoRevive, the
 * router host, session-end exits, and the power and notification schedulers. It then runs the tray
 * icon on a message loop with no form until Application.Exit is called.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using fenlania.Power;
using fenlania.Scheduler;
using Microsoft.Win32;

namespace fenlania
{
    static class Program
    {
        public static AutoRevive ms_AutoRevive = null;

        /// <summary>
        /// KISAgent의 자동부활을 진행하는 및 trayicon을 관리하는 Program의 Entry point
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool mutexCreated;
            // The mutex is requested as initially owned. A second launch sees mutexCreated false
            // and returns at once.
            var mutex = new Mutex(true, "belsalorengine", out mutexCreated);
            if (mutexCreated == false)
            {
                return;
            }
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ms_AutoRevive = new AutoRevive();

            if (args.Length == 0)
                ms_AutoRevive.ROUTERSERVER = "router.searchhub.example";
            else
                ms_AutoRevive.ROUTERSERVER = args[0];

            // Both handlers exit with code -2, the code that ExitCatchforKIS and
            // ExitCatchforKISAgent skip.
            SystemEvents.SessionEnded += new SessionEndedEventHandler(SystemEventsSessionEnded);
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEventsSessionEnding);

            PowerCheckManager.Instance.StartSchedule();
            NotificationScheduler.Instance.Start();

            // ProcessIcon is assigned before Display because ContextMenus.Start reaches the icon
            // through ms_AutoRevive. Leaving the using block disposes it after the loop ends.
            using (ms_AutoRevive.ProcessIcon = new ProcessIcon())
            {
                ms_AutoRevive.ProcessIcon.Display();

                Application.Run();
            }
            // The mutex must outlive the message loop, or a collection could free its name.
            GC.KeepAlive(mutex);
        }

        private static void SystemEventsSessionEnded(object sender, SessionEndedEventArgs e)
        {
            System.Environment.Exit(-2);
        }

        private static void SystemEventsSessionEnding(object sender, SessionEndingEventArgs e)
        {
            System.Environment.Exit(-2);
        }

    }
}
