/*
 * Handles the environment menu's links: settings, premium purchase, notices, help and terms. When
 * the menu is built, the premium link text is chosen from the account's expiry state, and a "new"
 * icon is shown when an announcement is newer than the one last read. Opening the notices stores
 * the system's latest announcement time as read, saves the settings and hides the icon before the
 * dialog opens.
 */
#region

using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppFramework.Notification;
using BelsaLor.Dlg.Environment;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using log4net;
using WpfBaseLibrary.Util;

#endregion

namespace BelsaLor.Controls
{
	public partial class EnvironmentMenu
	{
		#region :: Initialize	

		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public EnvironmentMenu()
        {
            InitializeComponent();
            InitPremium();
            InitNewAnnounce();
        }
	    
	    private void InitPremium()
        {
            try
            {
                // An expired account gets the upgrade wording and an active one gets the extend
                // wording; if this throws, the error is logged and the text keeps its XAML value.
                BtnPremiumUpgrade.Text = SharedData.Instance.AccountInfoData.IsExpired
                    ? Localize.s09_link_upgrade_premium
                    : Localize.s09_link_extend_premium;
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }

		private void InitNewAnnounce()
        {
            var hasNew = false;

            if (SharedData.Instance.AppSetting.LastAnnounceTime == null)
            {
                // 공지사항을 눌러 본적이 없으면, New icon 을 표시함.
                hasNew = true;
            }
            else
            {
                // 마지막 공지사항 생성 시간 보다 읽은 시간이 작으면, New 로 표시함
                if (SharedData.Instance.SystemInfo.LastAnnounceTime >
                    SharedData.Instance.AppSetting.LastAnnounceTime)
                {
                    hasNew = true;
                }
            }

            AnnounceNewIcon.Visibility = hasNew ? Visibility.Visible : Visibility.Collapsed;
        }

		#endregion

		#region :: Environment Set

		private void OnEnvironmentClick(object sender, MouseButtonEventArgs e)
        {
            WindowUtil.ShowDialog(new EnvironmentDlg(), Window.GetWindow(this));
            // Posted only after ShowDialog returns, so observers react once the settings dialog
            // has closed.
            NotificationCenter.DefaultCenter.PostNotification(this, "env_close", null);
        }

		#endregion

		#region :: Buy Premium

		private void OnPremiumUpgradeClick(object sender, MouseButtonEventArgs e)
        {
			WindowUtil.ShowDialog(new PremiumPaymentDlg(), Window.GetWindow(this));	
        }
		
		#endregion

		#region :: Notice
		
		private void OnNoticeClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the notices as read before the dialog opens hides the icon right away, and
            // Save keeps that state for later sessions.
            SharedData.Instance.AppSetting.LastAnnounceTime = SharedData.Instance.SystemInfo.LastAnnounceTime;
            SharedData.Instance.AppSetting.Save();
            InitNewAnnounce();

            WindowUtil.ShowDialog(new AnnounceDlg(), Window.GetWindow(this));
        }

		#endregion

		#region :: Help & Term

		private void OnHelpClick(object sender, MouseButtonEventArgs e)
        {
			WebUtil.OpenUrl("help");
        }

        private void OnTermClick(object sender, MouseButtonEventArgs e)
        {
			WebUtil.OpenUrl("service");
        }

        #endregion
    }
}
