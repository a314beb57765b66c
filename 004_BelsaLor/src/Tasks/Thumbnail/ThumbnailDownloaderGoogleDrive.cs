/*
 * Downloads a thumbnail from Google Drive through DriveApis with the device's AuthKey and blocks
 * until it finishes, so the file exists when ExecuteDownload returns its path.
 */
using BelsaLor.Api.ThirdParty.GoogleDrive;
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Tasks.Thumbnail
{
    public class ThumbnailDownloaderGoogleDrive : ThumbnailDownloadWorker
    {
        public ThumbnailDownloaderGoogleDrive(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void DoDownload(string savePath, string saveFileName)
        {
            var api = new DriveApis();
            // The handler rethrows the reported exception from inside the event, so a download
            // failure surfaces as an exception rather than passing unnoticed.
            api.DownloadFail += (sender, args) =>
            {
                throw args.Exception;
            };
            // Wait blocks the calling thread until the task ends, and a faulted task surfaces as
            // an AggregateException.
            api.DownloadThumbnail(SearchResultItem.Url, savePath, saveFileName, DeviceInfo.AuthKey).Wait();
        }
    }
}
