/*
 * Base for all device downloads, running the transfer on a BackgroundWorker thread.
 * RunDownloadAsync stores the item, target folder and optional indicator window, then starts the
 * worker. OnDoWork runs the subclass pre-processing, picks a file name not yet in the folder, puts
 * the full path in the result, lets the subclass write the file, and marks it read-only.
 * Cancelling either aborts the saved worker thread or arrives as a KMS download-cancel error, and
 * both end as a cancelled result. DownloaderFactory picks the subclass by device kind.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using AppFramework.Utils;
using BelsaLor.Api.Was.Model;
using BelsaLor.Controls;
using BelsaLor.Controls.Loading;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Exceptions.Download;
using BelsaLor.Utils;
using KMSCC;
using log4net;

namespace BelsaLor.Tasks.Download
{
    public abstract class DownloadBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Handlers decide whether a large relay download may go ahead. With several handlers, only
        /// the last one's return value counts.
        /// </summary>
        public delegate Boolean CheckRelayDownloadDelegate(object sender, EventArgs e);

        public event CheckRelayDownloadDelegate CheckRelayDownload;

        #region Property

        /// <summary>
        /// Set only when an indicator window is given, and cleared on completion.
        /// </summary>
        protected IIndicator DownloadIndicator;
        public DeviceInfoData Device { get; private set; }
        public DownloadWorkInfoData DownloadWorkInfo { get; private set; }
        public string DownloadFolderPath { get; private set; }
        public IndicatorWindow IndicatorWindow { get; private set; }

        /// <summary>
        /// The thread running OnDoWork, kept so CancelDownload can abort it. It is null whenever no
        /// download is running.
        /// </summary>
        private Thread _workerThread;

        #endregion

        protected DownloadBackgroundWorker(DeviceInfoData device)
        {
            Device = device;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _workerThread = Thread.CurrentThread;
            // The pool thread takes the application's UI culture so messages built during the
            // download match the user's language.
            _workerThread.CurrentUICulture = BelsaLorApplication.CurrentUiCulture;

            try
            {
                OnDoDownloadPreProcessing();

                // The name is fixed before any bytes are written, so subclasses get a name that
                // did not exist at this point.
                var downloadFileName = CheckDuplicateFileName(DownloadFolderPath, GetDownloadFileName());
                var filePath = string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName);
                e.Result = filePath;

                OnDoDownloadWork(downloadFileName);

                SetReadOnly(filePath);

                // Raises DoWork for outside subscribers only after the file has been written.
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                // ResetAbort is required; without it the abort is rethrown at the end of this
                // catch and the worker reports an error instead of a cancel.
                e.Cancel = true;
                Thread.ResetAbort();
            }
            catch (KMSException ex)
            {
                // Only the download-cancel code counts as a cancel. Any other KMS error propagates
                // and appears as the completed event's Error.
                if (ex.ErrorCode == KMSException.ERR_DOWNLOADCANCEL)
                {
                    e.Cancel = true;
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The pool thread goes on to other work, which CancelDownload must not reach.
                _workerThread = null;
            }
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // Raised through the context captured by RunWorkerAsync, normally the UI thread, so
            // the indicator can be updated directly.
            if (DownloadIndicator != null)
                DownloadIndicator.SetProgress(e.ProgressPercentage);

            base.OnProgressChanged(e);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (IndicatorWindow != null)
                IndicatorWindow.HideIndicator();

            // Clears the reference so no later progress is shown on this indicator.
            DownloadIndicator = null;

            base.OnRunWorkerCompleted(e);
        }

        protected abstract void OnDoDownloadPreProcessing();

        protected abstract void OnDoDownloadWork(string downloadFileName);

        /// <summary>
        /// IMAP messages become "&lt;name&gt;.eml" and mail from other devices becomes
        /// "&lt;name&gt;.html". Everything else, including IMAP attachments, keeps its name with
        /// HTML removed. Invalid characters are replaced in all three cases.
        /// </summary>
        protected virtual string GetDownloadFileName()
        {
            if (Device.DeviceKind == DeviceKind.Imap && DownloadWorkInfo.Attached == false)
            {
                return FileUtil.ReplaceInvalidFileName(DownloadWorkInfo.FileName + ".eml");
            }
            else if (DownloadWorkInfo.Type == "mail" && Device.DeviceKind != DeviceKind.Imap)
            {
                return FileUtil.ReplaceInvalidFileName(DownloadWorkInfo.FileName + ".html");
            }
            else
            {
                return FileUtil.ReplaceInvalidFileName(StringUtil.DeleteHtml(DownloadWorkInfo.FileName));
            }
        }

        //HACK - 팀뷰어로 다운로드하는 경우 같은 파일명으로 중복이 되는 경우가 발생함으로 같은 이름의 파일 존재 시 파일명 변경
        protected string CheckDuplicateFileName(string savePath, string saveFileName)
        {
            // Each try renames the original name with the next suffix (1, 2, 3 and so on), so
            // suffixes never stack on one another. The loop stops at the first name not on disk.
            var newSuffix = 1;
            var fileName = saveFileName;
            while (File.Exists(string.Format("{0}\\{1}", savePath, fileName)))
            {
                fileName = FileUtil.ReName(saveFileName, newSuffix);
                newSuffix++;
            }

            return fileName;
        }

        private void SetReadOnly(string filePath)
        {
            try
            {
                //PC클라이언트를 통해서 파일을 다운로드 하게 되면 읽기전용 속성을 부가하여 쓰기작업을 하지 못하도록 해준다
                var fileAttribute = File.GetAttributes(filePath);
                // Adds ReadOnly while keeping the file's other attributes.
                fileAttribute = fileAttribute | FileAttributes.ReadOnly;
                File.SetAttributes(filePath, fileAttribute);
            }
            catch
            {
                //오프라인 다운로드 파일이 실행중에 있으면 위와같은 경유에 아래와같은 예외 발생
                //사용 중인 다른 프로세스 때문에 작업을 완료할 수 없을입니다.
            }
        }

        /// <summary>
        /// The properties must be set before RunWorkerAsync because OnDoWork reads them on the
        /// worker thread. Calling this while the worker is busy makes RunWorkerAsync throw.
        /// </summary>
        public virtual void RunDownloadAsync(DownloadWorkInfoData item, string downloadFolderPath, IndicatorWindow indicatorWindow)
        {
            DownloadWorkInfo = item;
            DownloadFolderPath = downloadFolderPath;
            IndicatorWindow = indicatorWindow;

            WorkerReportsProgress = true;
            IIndicator indicator;
            if (IndicatorWindow != null)
            {
                indicator = IndicatorWindow.ShowDownloadIndicator();
                // The indicator's cancel button calls the virtual CancelDownload, so subclass
                // overrides are used.
                indicator.Cancel += (sender, args) =>
                {
                    CancelDownload();
                };
                DownloadIndicator = indicator;
            }

            RunWorkerAsync();

            // The button is enabled only after the worker has started. The cast requires the
            // indicator to be a DownloadingIndicator.
            if (DownloadIndicator != null)
                ((DownloadingIndicator)DownloadIndicator).EnableButton(true);
        }

        public virtual void CancelDownload()
        {
            // There is nothing to cancel when no download is inside OnDoWork.
            if (_workerThread == null || !_workerThread.IsAlive)
                return;

            // The work may have ended since the check above.
            _workerThread?.Abort();
            _workerThread = null;
        }

        protected bool DoCheckRelayDownload()
        {
            // With no handler, the relay download is allowed.
            if (CheckRelayDownload != null)
                return CheckRelayDownload(this, new EventArgs());

            return true;
        }

        internal static class DownloaderFactory
        {
            /// <summary>
            /// Windows and Mac share the agent downloader, and Android and Iphone share the mobile
            /// one. Any other kind throws.
            /// </summary>
            public static DownloadBackgroundWorker CreateDownloadBackgroundWorker(DeviceInfoData device)
            {
                switch (device.DeviceKind)
                {
                    case DeviceKind.Windows:
                    case DeviceKind.Mac:
                        return new DownloadAgent(device);
                    case DeviceKind.Android:
                    case DeviceKind.Iphone:
                        return new DownloadMobile(device);
                    case DeviceKind.Dropbox:
                        return new DownloadDropbox(device);
                    case DeviceKind.GoogleDrive:
                        return new DownloadGoogleDrive(device);
                    case DeviceKind.Evernote:
                        return new DownloadEvernote(device);
                    case DeviceKind.Imap:
                        return new DownloadImap(device);
                    default:
                        throw new Exception("do not support download");
                }
            }
        }
    }
}
