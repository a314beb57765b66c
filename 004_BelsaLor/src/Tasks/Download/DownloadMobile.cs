/*
 * Prepares and runs a download from a mobile device. Before the download it sends a
 * "download_request" push to the device through WasApi. It then ping-tests the device through the
 * relay server up to five times and shows the attempt number in the download indicator. When no
 * ping succeeds it throws, so the download does not start. Afterwards it downloads the file
 * through an AgentApi for the device and reports progress through the base callback. UI updates go
 * through the application dispatcher, because these steps block with Thread.Sleep and so run away
 * from the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Localization;
using BelsaLor.Utils;
using KMSCC;

namespace BelsaLor.Tasks.Download
{
    public class DownloadMobile : DownloadAgent
    {
        private const int PingTestDelayTime = 4 * 1000;
        private const int PingLimitRetryCount = 5;

        public DownloadMobile(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
            Application.Current.Dispatcher.Invoke(() => DownloadIndicator.SetMessage(Localize.s01_text_loading));
            Api.Was.WasApi.Instance.PushSend(this.Device.DeviceKey, "download_request");
            // The first ping waits this long after the push. In the worst case all five pings
            // fail, and the method sleeps six times for 4000 ms each, about 24 seconds plus the
            // time of the pings, before it throws.
            Thread.Sleep(PingTestDelayTime);

            var agentConType = AgentConType.None;
            for (var i = 0; i < PingLimitRetryCount; i++)
            {
                Application.Current.Dispatcher.Invoke(
                    () => DownloadIndicator.SetMessage(string.Format("{0} ({1})", Localize.s01_text_loading, i + 1)));
                agentConType = AgentHelper.PingTest(SharedData.Instance.AccountInfoData.Email, Device, SharedData.Instance.RelayServerIp, SharedData.Instance.RelayServerPort);
                if (agentConType != AgentConType.None)
                {
                    break;
                }
                Thread.Sleep(PingTestDelayTime);
            }

            // None remains only when every attempt failed.
            if (agentConType == AgentConType.None)
            {
                throw new Exception("Mobile Connection Fail");
            }
            Application.Current.Dispatcher.Invoke(() => DownloadIndicator.SetMessage(Localize.s35_dialog_text_downloading));
        }

        protected override void DownloadFromAgent(string downloadFileName)
        {
            DoCheckRelay();
            this._api = new AgentApi(this.Device);

            // Attached items are requested with the type "attach" instead of their own type, and
            // the source kind is "pop3" for Imap devices and "pc" for every other kind.
            this._api.DownloadOriginal(
                this.DownloadWorkInfo.Url,
                this.DownloadWorkInfo.Attached ? "attach" : this.DownloadWorkInfo.Type,
                Device.DeviceKind == DeviceKind.Imap ? "pop3" : "pc", 
                this.Device.DeviceKey,
                this.DownloadFolderPath,
                downloadFileName,
                DownloadProgressCallback,
                Device.DeviceKey,
                GetAgentClient());
        }

        protected override KMSClient GetAgentClient()
        {
            var agentClient = AgentHelper.GetAgent(SharedData.Instance.AccountInfoData.Email, 
                SharedData.Instance.RelayServerIp, 
                SharedData.Instance.RelayServerPort, 
                Device, 
                true);
            return agentClient;
        }
    }
}
