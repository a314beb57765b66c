/*
 * Downloads a thumbnail from Dropbox. It builds a DropNetClient from the app credentials and the
 * device's AuthKey and requests the medium-size thumbnail of the item's URL. The returned bytes
 * are written to the file the base class named, and a null result throws instead.
 */
using System.IO;
using DropNet;
using DropNet.Models;
using BelsaLor.Api.Was.Model;

namespace BelsaLor.Tasks.Thumbnail
{
    public class ThumbnailDownloaderDropbox : ThumbnailDownloadWorker
    {
        private const string AppKey = "DROPBOX_APP_KEY_PLACEHOLDER";
        private const string AppSecret = "DROPBOX_APP_SECRET_PLACEHOLDER";

        public ThumbnailDownloaderDropbox(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void DoDownload(string savePath, string saveFileName)
        {
            var client = new DropNetClient(AppKey, AppSecret, DeviceInfo.AuthKey, null);

            var rowData = client.GetThumbnail(SearchResultItem.Url, ThumbnailSize.Medium);

            if (rowData != null)
            {
                // Built the same way as the path ExecuteDownload returns, so the caller receives
                // the file written here.
                var localFile = string.Format(@"{0}\{1}", savePath, saveFileName);
                // File.Create overwrites any existing file of the same name.
                using (var fs = File.Create(localFile))
                {
                    var w = new BinaryWriter(fs);
                    w.Write(rowData);
                }
            }
            else
            {
                // Throwing here stops ExecuteDownload from returning a path to a file that was
                // never written.
                throw new System.Exception("rowdata is null");
            }
        }
    }
}
