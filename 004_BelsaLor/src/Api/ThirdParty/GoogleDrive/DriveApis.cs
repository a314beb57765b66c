/*
 * Wraps Google Drive v2 calls for one device, where each call builds a new DriveService from the
 * given refresh token and runs its work on a pool task. GetFileList resolves the folder first,
 * then pages through its untrashed children into a DriveFileListData. Both download methods write
 * into saveFolder under saveFileName and route their body through Fail, which turns an exception
 * into a DownloadFail event when a handler is attached. DownloadProgress is raised from the
 * download's task, not from the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelsaLor.Env;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Download;
using Google.Apis.Drive.v2;
using Google.Apis.Services;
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
        /// <summary>
        /// Holds the Drive id of the listed folder, so a "/" request comes back with the root's
        /// real id rather than "/".
        /// </summary>
        public string CurrentPath { get; set; }
    }

    /// <summary>
    /// 구글 드라이브 API: listing, downloads and thumbnails with a device's refresh token. A failed
    /// download raises DownloadFail on the download's own task and leaves no file behind.
    /// </summary>
    public class DriveApis
    {
        /// <summary>
        /// Carries the running total of bytes received so far, not the size of the latest chunk.
        /// </summary>
        public event EventHandler<GoogleDriveDownloadProgressArgs> DownloadProgress;

        public event EventHandler<GoogleDriveDownloadFailArgs> DownloadFail;

        /// <summary>
        /// The device's auth key is the refresh token of its Google sign-in; the credential turns it
        /// into access tokens as the requests need them.
        /// </summary>
        private static DriveService CreateService(string refreshToken)
        {
            var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
            {
                ClientSecrets = new ClientSecrets { ClientId = EnvServer.Instance.GoogleKey, ClientSecret = EnvServer.Instance.GoogleSecret },
            });
            return new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = new UserCredential(flow, "user", new TokenResponse { RefreshToken = refreshToken }),
            });
        }

        /// <summary>
        /// The browser names the root "/"; the Drive calls it "root".
        /// </summary>
        public Task<DriveFileListData> GetFileList(string folderId, string authKey)
        {
            return Task.Run(() =>
            {
                var service = CreateService(authKey);
                var folder = service.Files.Get(folderId == "/" ? "root" : folderId).Execute();
                var files = new List<DriveFile>();
                var request = service.Files.List();
                // Lists direct children only and leaves out trashed items; it uses the resolved
                // id, so "/" is sent as the root's id.
                request.Q = $"'{folder.Id}' in parents and trashed = false";
                // Each page's NextPageToken feeds the next request, and the loop ends when the
                // server returns none. With two pages, the first Execute sends no token, and the
                // second sends page one's token and gets null back.
                do
                {
                    var page = request.Execute();
                    files.AddRange(page.Items);
                    request.PageToken = page.NextPageToken;
                } while (request.PageToken != null);
                // ParentId is null for a folder that has no parents, such as the root.
                return new DriveFileListData { Files = files, ParentId = folder.Parents?.FirstOrDefault()?.Id, CurrentPath = folder.Id };
            });
        }

        public Task DownloadFileWithFileId(string fileId, string saveFolder, string saveFileName, string authKey)
        {
            return Task.Run(() => Fail(() =>
            {
                var request = CreateService(authKey).Files.Get(fileId);
                request.MediaDownloader.ProgressChanged += progress => DownloadProgress?.Invoke(this, new GoogleDriveDownloadProgressArgs(progress.BytesDownloaded));
                var path = Path.Combine(saveFolder, saveFileName);
                IDownloadProgress result;
                // The stream is disposed before the status check, so File.Delete can remove the
                // partial file.
                using (var stream = File.Create(path))
                {
                    result = request.DownloadWithStatus(stream);
                }
                if (result.Status == DownloadStatus.Failed)
                {
                    File.Delete(path);
                    throw result.Exception;
                }
            }));
        }

        public Task DownloadThumbnail(string fileId, string saveFolder, string saveFileName, string authKey)
        {
            return Task.Run(() => Fail(() =>
            {
                var service = CreateService(authKey);
                var link = service.Files.Get(fileId).Execute().ThumbnailLink;
                if (link == null)
                    throw new InvalidDataException("No thumbnail for " + fileId);
                // The bytes are fetched before WriteAllBytes runs, so a failed fetch creates no
                // file; a failure from .Result arrives wrapped in an AggregateException.
                File.WriteAllBytes(Path.Combine(saveFolder, saveFileName), service.HttpClient.GetByteArrayAsync(link).Result);
            }));
        }

        private void Fail(Action download)
        {
            // With no DownloadFail handler the filter is false, so the exception is not caught and
            // faults the returned task instead.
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
