using System;
using System.Linq;
using System.Windows.Forms;
using BelsaLor.Enums;
using fenlania.Checker;
using fenlania.Localization;
using fenlania.Was;
using fenlania.Was.Exceptions;
using KMSCC;

namespace fenlania.Scheduler
{
    /// <summary>
    /// At start and once a day: asks the WAS whether this PC is a registered device. If it is, the tray shows
    /// how many mobile devices the account holds and each mobile device is pushed how many PCs it
    /// holds; if it is not, or no one is signed in, the tray suggests signing up.
    /// </summary>
    public class NotificationScheduler : ScheduleChecker
    {
        private const int ScheduleInterval = 24 * 3600000;
        public const string PushMessageType = "notification";
        private static NotificationScheduler _instance;

        public static NotificationScheduler Instance => _instance ?? (_instance = new NotificationScheduler());

        private NotificationScheduler() : base(ScheduleInterval, true)
        {
        }

        public void Start()
        {
            StartSchedule();
        }

        protected override void OnDoCheck()
        {
            try
            {
                if (!WasApi.Instance.IsRegisteredDevice(KMSClient.GetDeviceKey()))
                {
                    Notify(TextResource.suggest_signup);
                    return;
                }

                var devices = WasApi.Instance.DeviceProfileList().Values;
                var pcCount = devices.Count(d => d.DeviceKind == DeviceKind.Windows || d.DeviceKind == DeviceKind.Mac || d.DeviceKind == DeviceKind.Linux);
                var mobiles = devices.Where(d => d.DeviceKind == DeviceKind.Android || d.DeviceKind == DeviceKind.Iphone).ToList();

                Notify(string.Format(TextResource.noti_indexed_count_mobile, mobiles.Count));
                foreach (var mobile in mobiles)
                {
                    WasApi.Instance.PushSend(mobile.DeviceKey, PushMessageType, string.Format(TextResource.noti_indexed_count_pc, pcCount));
                }
            }
            catch (NotFoundApiKeyException)
            {
                Notify(TextResource.suggest_signup);
            }
            catch (Exception e)
            {
                // The WAS is out of reach: the next check tries again.
                Log.Put($"Notification check failed : {e.Message}");
            }
        }

        private static void Notify(string message)
        {
            NotificationUtil.FireNotification(Program.ms_AutoRevive?.ProcessIcon?.NotifyIcon, ToolTipIcon.Info, "BelsaLor", message,
                (sender, args) => Program.ms_AutoRevive.RunBelsaLor(), ScheduleInterval);
        }
    }
}
