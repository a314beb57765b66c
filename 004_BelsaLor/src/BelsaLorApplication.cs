/*
 * Application class that sets the UI culture and stops the product's helper processes, either by
 * name through the base class's ProcessKill or by process IDs stored in the registry. RunUpdate
 * stops all of them, then launches the updater with the update URL from SharedData.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using BelsaLor.Controls.Message;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;
using Microsoft.Win32;
using WpfBaseLibrary.Applications;

namespace BelsaLor
{
    public class BelsaLorApplication : ProcessManagementApplication
    {
        #region Fields
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static CultureInfo CurrentUiCulture { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Only a stored locale of ko or en, in any case, switches the thread culture; for example,
        /// KO gives ko-KR. Any other non-empty value keeps the current culture but still copies it
        /// into Localize.Culture, and an empty value leaves Localize.Culture unchanged.
        /// CurrentUiCulture is recorded in every case.
        /// </summary>
        public void InitLocalization()
        {
            string installedLocale = LocaleUtil.GetInstalledLocale();
            if (String.IsNullOrEmpty(installedLocale) == false)
            {
                if (installedLocale.ToLower().Equals("ko"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ko-KR");
                }
                else if (installedLocale.ToLower().Equals("en"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                }
                Localize.Culture = Thread.CurrentThread.CurrentUICulture;
            }
            CurrentUiCulture = Thread.CurrentThread.CurrentUICulture;
        }


        public void AgentProcessKill()
        {
            base.ProcessKill("KISAgent");
        }

        /// <summary>
        /// Kills the registry-listed Java processes first, then the others by name. KISAgent is
        /// included, so AgentProcessKill is not needed alongside this.
        /// </summary>
        public void AllBelsaLorBackProcessKill()
        {
            //1. 서버 인덱서 종료
            BelsaLorJavaProcessKill();
            //2. Agent Client 종료
            base.ProcessKill("belsalorenginee");
            base.ProcessKill("belsalor_txfd");
            //3. FileWatcher 종료
            base.ProcessKill("FileWatcher");

            base.ProcessKill("KISAgent");
            base.ProcessKill("KIS");
        }




        /// <summary>
        /// 자바로 실행한 인력엔진으로부터 실행된 자바 프로세스를 종료한다.
        /// </summary>
        public void BelsaLorJavaProcessKill()
        {
            try
            {
                // Opened writable because the JavaProcess value is deleted at the end. A missing
                // key or value means nothing is recorded, and the method returns.
                using var keyNode = Registry.CurrentUser.OpenSubKey(@"Software\BelsaLor", true);
                if (keyNode == null)
                {
                    return;
                }

                var processRegKey = keyNode.GetValue("JavaProcess");
                if (processRegKey == null)
                {
                    return;
                }

                // The value holds semicolon-separated IDs, so 1200;3400 kills 1200 and then 3400.
                // A bad entry, such as the empty piece after a trailing semicolon, throws in
                // Convert.ToInt32; it is logged and the loop moves on.
                var processIds = Convert.ToString(processRegKey).Split(';');
                foreach (var strPid in processIds)
                {
                    try
                    {
                        base.ProcessKill(Convert.ToInt32(strPid), true);
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error(Logger, e.Message, e);
                    }
                }

                // Deleted even when some kills failed, so those IDs are not retried later.
                keyNode.DeleteValue("JavaProcess");
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }

        protected void RunUpdate()
        {
            // Processes are stopped before Update.exe starts. If the launch fails they stay
            // stopped, and only a message box and a log entry follow.
            AllBelsaLorBackProcessKill();

            try
            {
                string updateFilePath = AppDomain.CurrentDomain.BaseDirectory + @"\Update.exe";
                Process.Start(updateFilePath, SharedData.Instance.SystemInfo.UpdateUrl);
            }
            catch (Exception e)
            {
                MsgBox.Show(Localize.s99_error_update_fail);
                LogUtil.Error(Logger, Localize.s99_error_update_fail, e);
            }
        }
        #endregion
    }
}
