/*
 * Periodically checks, through the ScheduleChecker base, whether a usable Java runtime or
 * development kit is installed, by reading the JavaSoft keys under HKLM in both the 32-bit and
 * 64-bit registry views. OnDoCheck runs CheckJava on four view and key pairs and folds the results
 * into one status. If that status is not OK, it shows an error balloon on the program's tray icon,
 * and clicking the balloon opens the Java download page. Instance hands out a single lazily
 * created object.
 */
using fenlania.Checker;
using fenlania.Localization;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace fenlania.Checker
{
    public class JavaChecker : ScheduleChecker
    {
        /// <summary>
        /// The three values rank the outcomes, and OnDoCheck folds several results into one of
        /// them.
        /// </summary>
        public enum JavaStatus
        {
            OK = 0,
            UpdateRequire = 1,
            NotInstalled = -1,
        }

        /// <summary>
        /// The instance is built on first access, and the private constructor blocks any other
        /// instances.
        /// </summary>
        public static JavaChecker Instance => _instance ?? (_instance = new JavaChecker());
        private JavaChecker() : base(ScheduleInterval, true)
        {
        }

        private const int ScheduleInterval = 3600000;
        private static JavaChecker _instance;

        protected override void OnDoCheck()
        {
            var ok32 = CheckJava(RegistryView.Registry32, @"SOFTWARE\JavaSoft\Java Runtime Environment");
            var ok64 = CheckJava(RegistryView.Registry64, @"SOFTWARE\JavaSoft\Java Runtime Environment");

            var ok32dev = CheckJava(RegistryView.Registry32, @"SOFTWARE\JavaSoft\Java Development Kit");
            var ok64dev = CheckJava(RegistryView.Registry64, @"SOFTWARE\JavaSoft\Java Development Kit");

            var jreStatus = JavaStatus.OK;
            // Any good install wins over an outdated one. For example, a 32-bit JRE at 1.6 plus a
            // 64-bit JDK at 1.8 yields OK, so no warning appears.
            if (ok32 == JavaStatus.OK || ok64 == JavaStatus.OK ||
                ok32dev == JavaStatus.OK || ok64dev == JavaStatus.OK)
            {
                jreStatus = JavaStatus.OK;
            }
            else if (ok32 == JavaStatus.UpdateRequire || ok64 == JavaStatus.UpdateRequire ||
                     ok32dev == JavaStatus.UpdateRequire || ok64dev == JavaStatus.UpdateRequire)
            {
                jreStatus = JavaStatus.UpdateRequire;
            }
            else
            {
                jreStatus = JavaStatus.NotInstalled;
            }

            switch (jreStatus)
            {
                case JavaStatus.NotInstalled:
                case JavaStatus.UpdateRequire:
                    NotificationWarning(Program.ms_AutoRevive.ProcessIcon.NotifyIcon, TextResource.noti_title_install,
                        TextResource.noti_sub_install, ScheduleInterval);
                    break;
            }
        }

        private JavaStatus CheckJava(RegistryView osType, string regPath)
        {
            try
            {
                using var arch = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, osType);
                using var regKey = arch.OpenSubKey(regPath);

                if (regKey == null)
                {
                    return JavaStatus.NotInstalled;
                }

                // A missing value or unparsable text throws and lands in the catch as
                // NotInstalled. For example, "1.6" parses to 1.6 and needs an update, while "1.8"
                // passes. The registry writes a dot in every culture.
                var currentVersion = Convert.ToDouble(regKey.GetValue("CurrentVersion").ToString(), CultureInfo.InvariantCulture);

                if (currentVersion < 1.7)
                {
                    return JavaStatus.UpdateRequire;
                }

                // The version subkey name is rebuilt from the parsed number, so "1.8" opens the
                // subkey "1.8". If the subkey is missing, the next line throws and the catch
                // returns NotInstalled.
                using var regVersionKey = regKey.OpenSubKey(currentVersion.ToString(CultureInfo.InvariantCulture));
                var regJreHomeValue = regVersionKey.GetValue("JavaHome").ToString();

                Log.Put($"JRE Path : {regJreHomeValue}");

                // A registry entry whose JavaHome folder has been deleted counts as not installed.
                return Directory.Exists(regJreHomeValue) ? JavaStatus.OK : JavaStatus.NotInstalled;
            }
            catch (Exception e)
            {
                Log.Put($"JRE Check Error : {e.Message}");
                return JavaStatus.NotInstalled;
            }
        }

        private void NotificationWarning(NotifyIcon notifyIcon, string title, string message, int timeout = 0)
        {
            if (notifyIcon == null) return;
            try
            {
                // Removing the handler before adding it keeps one handler attached across repeated
                // warnings, so a click opens only one page.
                notifyIcon.BalloonTipClicked -= NotifyIconOnBalloonTipClicked;
                notifyIcon.BalloonTipClicked += NotifyIconOnBalloonTipClicked;
                // The balloon timeout is ScheduleInterval, in milliseconds.
                notifyIcon.ShowBalloonTip(timeout, title, message, ToolTipIcon.Error);
            }
            catch
            {
                // ignored
            }
        }

        private void NotifyIconOnBalloonTipClicked(object sender, EventArgs eventArgs)
        {
            try
            {
                Process.Start("https://java.com/download/");
            }
            catch
            {
                // ignored
            }
        }
    }
}
