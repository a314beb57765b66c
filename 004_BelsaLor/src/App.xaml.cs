/*
 * Starts and ends the WPF application. Startup runs in a fixed order: RunningSingleInstance,
 * localization, log4net setup, a server check that fills SharedData.Instance.SystemInfo,
 * registration of the KMSClient notification callback, then loading a stored API key.
 * InitLoginSession and the final window choice both read SystemInfo, so the server check must come
 * first. The loaded key goes into both SharedData and WasApi, and whether one was loaded decides
 * between the main init window and the login or tutorial window. Every abort path runs through
 * SystemClose, which saves settings, stops the callback and ends the process, so no startup step
 * after it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using KMSCC;
using BelsaLor.Api.Was;
using BelsaLor.Controls.Message;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Dlg.Login;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Model;
using BelsaLor.Utils;
using BelsaLor.Work;

namespace BelsaLor
{
    public partial class App : BelsaLorApplication
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region --------------------- startup ---------------------
        
        /// <summary>
        /// Any step that calls SystemClose ends the process inside that call, so the steps below it
        /// never run.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            RunningSingleInstance();
            
            InitLocalization();
            InitLogger();
            InitCheckSystem();
            InitNotification();

            InitLoginSession();

            // The message boxes above close before any other window opens (App.xaml starts with an
            // explicit shutdown); from here on, closing the last window ends the program.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
            // ApiKey stays null when no key file exists, when the file was deleted because no
            // device is registered, or when reading or decrypting it failed. ExistDevice then
            // picks the login dialog over the tutorial.
            if (SharedData.Instance.ApiKey == null)
            {
                //session이 없을 경우 로그인 화면으로 간다. 
                if (SharedData.Instance.SystemInfo.ExistDevice)
                    new LoginDlg().Show();
                else
                    new TutorialDlg().Show();
            }
            else
                RunMainApplication();
        }

        /// <summary>
        /// Public so the main init window can also be opened from outside startup. Here it is used
        /// only when a stored session key was loaded.
        /// </summary>
        public void RunMainApplication()
        {
            new AppInitIndicatorDlg().Show();
        }
        #endregion        
        /// <summary>
        /// 로컬 자원을 초기화한다. 
        /// </summary>

        private void InitLogger()
        {
            // If log4net.config is absent from the application base folder, log4net is left
            // unconfigured. Errors go to the console because logging may not be set up at this
            // point.
            try
            {
                string strConfigFilePath = $@"{AppDomain.CurrentDomain.SetupInformation.ApplicationBase}log4net.config";
                if (File.Exists(strConfigFilePath))
                {
                    log4net.Config.XmlConfigurator.Configure(new FileInfo(strConfigFilePath));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        #region ---------------------------------- CheckAppUpdate ------------------------------
        /// <summary>
        /// Outcomes: maintenance shows the server message and exits. Needed asks the user, and Yes
        /// runs the updater and exits while No continues startup. Required runs the updater and
        /// exits without asking. Any other status continues. A SocketException shows the
        /// connection-failure text, and any other failure shows the maintenance text; both exit.
        /// </summary>
        private void InitCheckSystem()
        {
            try
            {
                //버전업과 재점검을 체크한다. 
                SharedData.Instance.SystemInfo = CommonWork.GetCheckSystem();


                //점검 시간이면 프로그램을 종료한다. 
                if (SharedData.Instance.SystemInfo.Maintenance) // is repairing
                {
                    MsgBox.Show(SharedData.Instance.SystemInfo.Message);
                    SystemClose();
                    return;
                }

                //업데이트 체크 
                switch (SharedData.Instance.SystemInfo.UpdateStatus)
                {
                    case UpdateStatus.Needed:
                            // These locals are scoped to the whole switch block, not only to this
                            // case.
                            string strTitle = Localize.s92_dialog_title_minor_update;
                            string strDesc = Localize.s92_dialog_text_minor_update;

                            var btnDataList = new List<MsgBoxButtonData>();
                            btnDataList.Add(new MsgBoxButtonData(Localize.s92_dialog_btn_update, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
                            btnDataList.Add(new MsgBoxButtonData(Localize.s92_dialog_btn_update_later, MsgBoxButtonColor.Gray, MessageBoxResult.No));

                            if (MsgBox.Show(strTitle, strDesc, null, btnDataList) == MessageBoxResult.Yes)
                            {
                                RunUpdate();
                                SystemClose();
                            }
                        break;
                    case UpdateStatus.Required:
                        RunUpdate();
                        SystemClose();
                        break;
                }
            }
            catch (SocketException exp)
            {
                MsgBox.Show(Localize.was_error_connectfail);
                LogUtil.Error(Logger, exp.Message, exp);
                SystemClose();
            }
            catch (Exception exp)
            {
                MsgBox.Show(Localize.s01_error_under_maintenance);
                LogUtil.Error(Logger, exp.Message, exp);
                SystemClose();
            }
        }
        #endregion

        private void InitNotification()
        {
            if (RegistryNotification()==false)
            {
                SystemClose();
            }
        }
     
        /// <summary>
        /// On failure the user is asked Yes/No: Yes retries by calling itself again, and No returns
        /// false. For example, two failures and then a success show two dialogs and return true.
        /// There is no retry limit, but each retry needs a click.
        /// </summary>
        private bool RegistryNotification()
        {
            try
            {
                KMSClient.SetNotifyCallback(ReceiveNotification);
                return true;
            }
            catch (Exception exp)
            {
                LogUtil.Error(Logger, exp.Message, exp);
                MessageBoxResult result = MsgBox.Show("Error", Localize.s99_error_block_firewall, MessageBoxButton.YesNo);
                return result == MessageBoxResult.Yes && RegistryNotification();
            }
        }

        /// <summary>
        /// Logs the raw JSON, then for each known NotiType refreshes the matching cached data
        /// through CommonWork. It then posts a NotificationCenter notification named with the same
        /// type string so listeners can react. Unknown types do nothing beyond the log. Bad JSON or
        /// a null NotiType throws inside the try and is only logged, so nothing is thrown back to
        /// the caller of the callback.
        /// </summary>
        private void ReceiveNotification(string json)
        {
            LogUtil.Info(Logger, json);

            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
                NotiParam parameter = (NotiParam)js.Deserialize(json, typeof(NotiParam));

                //장치 정보 변경
                if (parameter.NotiType.Equals("changed_device_info"))
                {
                    //장치 조회 API 
                    CommonWork.RefreshDeviceInfos();
                    AppFramework.Notification.NotificationCenter.DefaultCenter.PostNotification(null, parameter.NotiType, null);
                }
                //사용자 정보 변경
                else if (parameter.NotiType.Equals("changed_user_info"))
                {
                    CommonWork.RefreshAccountInfo();
                    AppFramework.Notification.NotificationCenter.DefaultCenter.PostNotification(null, parameter.NotiType, null);
                }
                //결제 완료
                else if (parameter.NotiType.Equals("payment_complete") || parameter.NotiType.Equals("upgrade_complete"))
                {
                    CommonWork.RefreshAccountInfo();
                    //사용자 정보 API 
                    AppFramework.Notification.NotificationCenter.DefaultCenter.PostNotification(null, parameter.NotiType, null);
                }
            }
            catch (Exception exp)
            {
                LogUtil.Error(Logger, exp.Message, exp);
            }
        }

        /// <summary>
        /// Reads SystemInfo, so InitCheckSystem must have succeeded first.
        /// </summary>
        private void InitLoginSession()
        {
            string strKeyPath = EnvConfigCommon.Instance.CommonEnvFolder + @"\session.apikey";

            //장치가 1개 이상 등록된 유저가 아닐경우 세션을 삭제한다. 
            if (SharedData.Instance.SystemInfo.ExistDevice == false)
            {
                try
                {
                    if (File.Exists(strKeyPath)) File.Delete(strKeyPath);
                }
                catch (Exception ex)
                {
                    LogUtil.Error(Logger, ex.Message, ex);
                }                
                // Returning here leaves ApiKey null, which sends startup to the tutorial.
                return;
            }

            //암호화된 apikey 를 복호화 하여 저장한다. 
            try
            {
                if (File.Exists(strKeyPath) == false) return;

                // BinaryReader.ReadString expects a length-prefixed string, so the file must have
                // been written with BinaryWriter.Write(string). FileShare.ReadWrite lets the file
                // be opened while another handle on it is open.
                using (BinaryReader fileBinaryReader = new BinaryReader(File.Open(strKeyPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string strEncApiKey = fileBinaryReader.ReadString();
                    string strApiKey = FileUtil.DecryptDES(strEncApiKey);

                    SharedData.Instance.ApiKey = strApiKey;
                    WasApi.Instance.ApiKey = strApiKey;
                }
            }
            catch (Exception ex)
            {
                // A file that cannot be read or decrypted is deleted, so the next start finds no
                // key instead of failing again. Only a failure before both assignments leaves
                // ApiKey null.
                try
                {
                    if (File.Exists(strKeyPath)) File.Delete(strKeyPath);
                }
                catch (Exception ex2)
                {
                    LogUtil.Error(Logger, ex2.Message, ex2);
                }

                LogUtil.Error(Logger, ex.Message, ex);
            }
        }

        #region ---------------------------- Close System ---------------------------------
        /// <summary>
        /// Order: settings are saved and the notification callback stopped before the process is
        /// terminated.
        /// </summary>
        public void SystemClose()
        {
            SaveConfig();
            KMSClient.StopNotifyCallback();

            ExitApplication();
        }

        /// <summary>
        /// The new instance is launched from the entry assembly's path before this one exits, so
        /// both processes briefly run at once.
        /// </summary>
        public void Restart()
        {
            SaveConfig();
            KMSClient.StopNotifyCallback();

            System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
            ExitApplication();
        }

        /// <summary>
        /// Nothing is saved when no settings object has been loaded into SharedData.
        /// </summary>
        private void SaveConfig()
        {
            if (SharedData.Instance.AppSetting != null)
                SharedData.Instance.AppSetting.Save();
        }

        private void ExitApplication()
        {
			Application.Current.Shutdown();
			// Environment.Exit ends the process at once with exit code 1 in every path that
			// reaches here, including a normal SystemClose or Restart.
			System.Environment.Exit(1);
        }
        #endregion ---------------------------- Close System ---------------------------------
    }
}
