/*
 * Downloads a Google Drive file by its id through DriveApis. The worker thread blocks until the
 * task finishes, and the API's byte counts become progress reports.
 */
using BelsaLor.Api.ThirdParty.GoogleDrive;
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Tasks.Download
{
    public class DownloadGoogleDrive : DownloadBackgroundWorker
    {
        public DownloadGoogleDrive(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
        }

        protected override void OnDoDownloadWork(string downloadFileName)
        {
            var driveApi = new DriveApis();
            driveApi.DownloadProgress += googleDriveApi_DownloadProgress;
            driveApi.DownloadFail += googleDriveApi_DownloadFail;
            driveApi.DownloadFileWithFileId(DownloadWorkInfo.Url, DownloadFolderPath, downloadFileName, Device.AuthKey).Wait();
        }

        private void googleDriveApi_DownloadProgress(object sender, GoogleDriveDownloadProgressArgs e)
        {
            // Progress is measured against the size stored in the work item: 3 MB of 12 MB reports
            // 25.
            var progressPercentage = (int)(((double)e.DownloadBytes / DownloadWorkInfo.Size) * 100.0);
            ReportProgress(progressPercentage);
        }

        private void googleDriveApi_DownloadFail(object sender, GoogleDriveDownloadFailArgs e)
        {
            throw e.Exception;
        }
    }
}
