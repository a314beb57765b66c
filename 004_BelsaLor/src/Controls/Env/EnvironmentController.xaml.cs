/*
 * Hosts the settings tabs, shows toast messages posted through the notification center, and
 * reports the viewed tab to analytics. The constructor registers the control for the "toast_env"
 * notification. That notification's user data becomes the toast text and starts the storyboard
 * from the control's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AppFramework.Notification;
using BelsaLor.Analytics;


namespace BelsaLor.Controls.Env
{
    public partial class EnvironmentController : UserControl, INotificationObserver
    {
        public EnvironmentController()
        {
            InitializeComponent();

            NotificationCenter.DefaultCenter.AddObserver(this, "toast_env");
        }

        public void OnNotificationReceived(string notificationName, object sender, object userData)
        {
            if (notificationName.Equals("toast_env"))
            {
                // userData must not be null here, since its ToString() result is shown as the
                // toast text.
                ShowToast(userData.ToString());
            }
        }

        public void ShowToast(string msg)
        {
            ToastMessage.Text = msg;
            var storyboard = FindResource("ToastAnimationStoryboard") as System.Windows.Media.Animation.Storyboard;
            // FindResource throws when the key is missing, so this check only guards against a
            // resource of another type.
            if (storyboard != null)
                storyboard.Begin();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler reads EnvTab.SelectedIndex rather than the event args. Indices 0 to 4
            // map to the device, object, status, account and history screens, and any other index,
            // such as -1 with nothing selected, tracks nothing.
            switch (EnvTab.SelectedIndex)
            {
                case 0:
                    GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_settings_device");
                    break;
                case 1:
                    GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_settings_object");
                    break;
                case 2:
                    GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_settings_status");
                    break;
                case 3:
                    GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_settings_account");
                    break;
                case 4:
                    GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_settings_history");
                    break;
            }
        }
    }
}
