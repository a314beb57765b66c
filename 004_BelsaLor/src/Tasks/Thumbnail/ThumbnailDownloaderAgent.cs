/*
 * Downloads a thumbnail from a Windows or Mac device through an AgentApi built for the device,
 * writing it to the save path and file name the base class chose.
 */
using KMSCC;
using AgentApi = BelsaLor.Api.Agent.AgentApi;

namespace BelsaLor.Tasks.Thumbnail
{
    public class ThumbnailDownloaderAgent : ThumbnailDownloadWorker
    {
        public ThumbnailDownloaderAgent(Api.Was.Model.DeviceInfoData device)
            : base(device)
        {
        }

        protected override void DoDownload(string savePath, string saveFileName)
        {
            var agent = new AgentApi(DeviceInfo);
            agent.DownloadThumbnail(SearchResultItem.Url, 63, 63, 0, savePath, saveFileName, downloadCallback, null);
        }

        /// <summary>
        /// Progress reports are accepted and ignored.
        /// </summary>
        private void downloadCallback(long lTotalSize, long lCurrentSize)
        {
        }

    }

}
