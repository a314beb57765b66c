/*
 * Downloads a file from a Windows or Mac device. If the device is this machine and the item is a
 * plain file, the file at the item's Url is copied locally in 1 MB chunks. Otherwise it is fetched
 * from the device's agent through AgentApi over a KMSClient, after an optional relay size check.
 * Both paths report through DownloadProgressCallback, which limits how often progress is sent.
 * CancelDownload checks whether an AgentApi exists to decide how to stop.
 */
using System;
using System.IO;
using AppFramework.Utils;
using KMSCC;
using KMSCC.Network;
using BelsaLor.Api.Agent;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Exceptions.Download;
using BelsaLor.Model;
using BelsaLor.Utils;

namespace BelsaLor.Tasks.Download
{
    public class DownloadAgent : DownloadBackgroundWorker
    {
        /// <summary>
        /// Ticks of the last progress report; 0 means nothing has been reported yet.
        /// </summary>
        private long _agentCallbackTime;
        /// <summary>
        /// Stays null until DownloadFromAgent runs, which is how CancelDownload tells an agent
        /// transfer from a local copy.
        /// </summary>
        protected AgentApi _api = null;

        public DownloadAgent(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
        }

        protected override void OnDoDownloadWork(string downloadFileName)
        {
            //다운로드 하려는게 오프라인 파일이고
            //로컬에 존재하면 로컬에 있는파일을 복사해서 다운 받는다
            if (Device == SharedData.Instance.GetCurrentDeviceInfoData() && DownloadWorkInfo.Type != "mail" && DownloadWorkInfo.Attached == false)
            {
                DownloadLocalCopy(downloadFileName);
            }
            else
            {
                DownloadFromAgent(downloadFileName);
            }
        }

        protected virtual void DownloadLocalCopy(string downloadFileName)
        {
            byte[] buffer = new byte[1048576];

            using (var rs = new FileStream(DownloadWorkInfo.Url, FileMode.Open, FileAccess.Read))
            {
                var progressTotalSize = rs.Length;
                // CreateNew fails if the file already exists; the base class has already picked a
                // name that was free.
                using (var fs = new FileStream(
                    string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName), FileMode.CreateNew, FileAccess.Write))
                {
                    long progressCurrentSize = 0;
                    int readSize;
                    while ((readSize = rs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        progressCurrentSize += readSize;
                        fs.Write(buffer, 0, readSize);

                        DownloadProgressCallback(progressTotalSize, progressCurrentSize);
                    }
                }
            }
        }

        protected virtual void DownloadFromAgent(string downloadFileName)
        {
            // Runs before _api is set. A refusal here therefore cancels through the base class by
            // aborting the worker thread, and OnDoWork turns that into a cancelled result.
            DoCheckRelay();

            _api = new AgentApi(Device);
            _api.DownloadOriginal(
                DownloadWorkInfo.Url,
                DownloadWorkInfo.Attached ? "attach" : DownloadWorkInfo.Type,
                Device.DeviceKind == DeviceKind.Imap ? "pop3" : "pc",
                Device.DeviceKey,
                DownloadFolderPath,
                downloadFileName,
                DownloadProgressCallback,
                null,
                GetAgentClient());
        }

        protected virtual void DoCheckRelay()
        {
            // 20971520 is 20 MB. Only larger files over a relay connection need a handler's
            // approval, and with no handler the download goes ahead.
            if (Device.ConType == AgentConType.Relay && DownloadWorkInfo.Size > 20971520L)
            {
                if (!DoCheckRelayDownload())
                {
                    CancelDownload();
                }
            }
        }

        protected virtual KMSClient GetAgentClient()
        {
            var host = SharedData.Instance.HostInfoDataMap[Device.HostKey];

            return AgentHelper.GetAgent(
                    SharedData.Instance.AccountInfoData.Email,
                    SharedData.Instance.RelayServerIp,
                    SharedData.Instance.RelayServerPort,
                    host,
                    true);
        }

        protected virtual void DownloadProgressCallback(long totalSize, long currentSize)
        {
            // The first call only starts the clock, so nothing is reported until 0.1 s has passed.
            if (_agentCallbackTime == 0)
            {
                _agentCallbackTime = DateTime.Now.Ticks;
            }

            //0.1초에 한번씩 이벤트 발생
            var callbackTime = DateTime.Now.Ticks;
            // Example: a call 0.15 s after the last report, with 5 MB of 20 MB done, reports 25
            // and resets the timer. Calls within 0.1 s of the last report are dropped.
            if (callbackTime - _agentCallbackTime > 1000000)
            {
                var progressPercentage = ((double)currentSize / totalSize * 100);
                ReportProgress(Convert.ToInt32(progressPercentage));
                _agentCallbackTime = callbackTime;
            }
        }

        /// <summary>
        /// An agent transfer is stopped through the API. A local copy, or a download that has not
        /// reached the agent yet, falls back to aborting the worker thread.
        /// </summary>
        public override void CancelDownload()
        {
            if (_api != null)
            {
                _api.DownloadCancel();
            }
            else
            {
                base.CancelDownload();
            }
        }
    }
}
