using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Drive.v2;
using DriveFile = Google.Apis.Drive.v2.Data.File;

namespace BelsaLor.Api.ThirdParty.GoogleDrive
{
    /// <summary>
    /// A folder of a Google Drive: its files, its parent and its own id.
    /// </summary>
    public class DriveFileListData
    {
        public IList<DriveFile> Files { get; set; }
        public string ParentId { get; set; }
        public string CurrentPath { get; set; }
    }

    /// <summary>
    /// 구글 드라이브 API: listing, downloads and thumbnails with a device's access token. A failed
    /// download raises DownloadFail on the download's own task.
    /// </summary>
    public class DriveApis
    {
        public event EventHandler<GoogleDriveDownloadProgressArgs> DownloadProgress;

        public event EventHandler<GoogleDriveDownloadFailArgs> DownloadFail;

        public Task<DriveFileListData> GetFileList(string folderId, string authKey)
        {
            return Task.Run(() =>
            {
                var service = new DriveService(authKey);
                var folder = service.Get(folderId);
                return new DriveFileListData { Files = service.List(folder.Id), ParentId = folder.ParentId, CurrentPath = folder.Id };
            });
        }

        public Task DownloadFileWithFileId(string fileId, string saveFolder, string saveFileName, string authKey)
        {
            return Task.Run(() => Fail(() =>
            {
                using (var stream = File.Create(Path.Combine(saveFolder, saveFileName)))
                {
                    new DriveService(authKey).Download(fileId, stream, done => DownloadProgress?.Invoke(this, new GoogleDriveDownloadProgressArgs(done)));
                }
            }));
        }

        public Task DownloadThumbnail(string fileId, string saveFolder, string saveFileName, string authKey)
        {
            return Task.Run(() => Fail(() =>
            {
                var thumbnail = new DriveService(authKey).Thumbnail(fileId);
                if (thumbnail == null)
                    throw new InvalidDataException("No thumbnail for " + fileId);
                File.WriteAllBytes(Path.Combine(saveFolder, saveFileName), thumbnail);
            }));
        }

        private void Fail(Action download)
        {
            try
            {
                download();
            }
            catch (Exception e) when (DownloadFail != null)
            {
                DownloadFail(this, new GoogleDriveDownloadFailArgs(e));
            }
        }
    }
}
