// Stand-in for the Google Drive client library (Google.Apis.Drive.v2), which no registry serves:
// only the members of its v2 surface that the client's DriveApis calls, over the real
// Google.Apis and Google.Apis.Auth types. The Drive of a device is the folder
// GOOGLEDRIVE_STANDIN_ROOT/<refresh token of the service's UserCredential>; a file's id is its
// path below that folder ("/", or "root", is the root). A token with no folder fails each request
// as Google's token endpoint does, with a TokenResponseException. An image's ThumbnailLink is
// served by the service's own HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Download;
using Google.Apis.Services;
using ThirdPartyStandIns;

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string MimeType { get; set; }
        public long? FileSize { get; set; }
        public string FileExtension { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public IList<ParentReference> Parents { get; set; }
        public string ThumbnailLink { get; set; }
    }

    public class ParentReference
    {
        public string Id { get; set; }
    }

    public class FileList
    {
        public IList<File> Items { get; set; }
        public string NextPageToken { get; set; }
    }
}

namespace Google.Apis.Drive.v2
{
    public class DriveService
    {
        private const string FolderMimeType = "application/vnd.google-apps.folder";
        private const string ThumbnailPrefix = "https://drive.standin.invalid/thumbnail?id=";
        private readonly string _refreshToken;

        public DriveService(BaseClientService.Initializer initializer)
        {
            // Only the credential's refresh token is read; it picks the folder and is never
            // exchanged or sent.
            _refreshToken = (initializer.HttpClientInitializer as UserCredential)?.Token?.RefreshToken;
            Files = new FilesResource(this);
            HttpClient = new HttpClient(new ThumbnailHandler(this));
        }

        public FilesResource Files { get; }

        public HttpClient HttpClient { get; }

        private string Root()
        {
            var root = StandInFolder.ForToken("GOOGLEDRIVE_STANDIN_ROOT", _refreshToken);
            if (root == null)
                throw new TokenResponseException(new TokenErrorResponse { Error = "invalid_grant", ErrorDescription = "Token has been expired or revoked." });
            return Path.GetFullPath(root).TrimEnd('/');
        }

        internal string Local(string id)
        {
            var root = Root();
            var local = Path.GetFullPath(Path.Combine(root, id == "root" ? "" : (id ?? "").TrimStart('/'))).TrimEnd('/');
            // A missing id throws FileNotFoundException here, whereas the Drive library reports a
            // missing file as a GoogleApiException with status 404.
            if (!local.StartsWith(root) || (!System.IO.File.Exists(local) && !Directory.Exists(local)))
                throw new FileNotFoundException("File not found: " + id);
            return local;
        }

        internal Data.File Describe(string id)
        {
            var root = Root();
            var local = Local(id);
            var isFolder = Directory.Exists(local);
            var path = "/" + local.Substring(root.Length).TrimStart('/');
            return new Data.File
            {
                Id = path,
                Title = path == "/" ? "" : Path.GetFileName(local),
                MimeType = isFolder ? FolderMimeType : System.Web.MimeMapping.GetMimeMapping(local),
                FileSize = isFolder ? (long?)null : new FileInfo(local).Length,
                FileExtension = isFolder ? null : Path.GetExtension(local).TrimStart('.'),
                ModifiedDate = isFolder ? Directory.GetLastWriteTime(local) : System.IO.File.GetLastWriteTime(local),
                Parents = path == "/" ? new List<Data.ParentReference>()
                    : new List<Data.ParentReference> { new Data.ParentReference { Id = "/" + Path.GetDirectoryName(local).Substring(root.Length).TrimStart('/') } },
                ThumbnailLink = StandInFolder.Thumbnail(local, 220) == null ? null : ThumbnailPrefix + Uri.EscapeDataString(path),
            };
        }

        private class ThumbnailHandler : HttpMessageHandler
        {
            private readonly DriveService _service;

            public ThumbnailHandler(DriveService service)
            {
                _service = service;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var link = request.RequestUri.AbsoluteUri;
                var thumbnail = link.StartsWith(ThumbnailPrefix)
                    ? StandInFolder.Thumbnail(_service.Local(Uri.UnescapeDataString(link.Substring(ThumbnailPrefix.Length))), 220)
                    : null;
                // Any link that is not a thumbnail link gets a 404 with no network access, whereas
                // the real service's HttpClient sends the request out.
                return Task.FromResult(thumbnail == null
                    ? new HttpResponseMessage(HttpStatusCode.NotFound)
                    : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(thumbnail) });
            }
        }
    }

    public class FilesResource
    {
        private readonly DriveService _service;

        public FilesResource(DriveService service)
        {
            _service = service;
        }

        public GetRequest Get(string fileId) => new GetRequest(_service, fileId);

        public ListRequest List() => new ListRequest(_service);

        public class GetRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;

            public GetRequest(DriveService service, string fileId)
            {
                _service = service;
                _fileId = fileId;
            }

            public Data.File Execute() => _service.Describe(_fileId);

            public Downloader MediaDownloader { get; } = new Downloader();

            /// <summary>Copies the file's content to the stream; a failure is reported, not thrown.</summary>
            public IDownloadProgress DownloadWithStatus(Stream stream)
            {
                long done = 0;
                try
                {
                    using (var input = System.IO.File.OpenRead(_service.Local(_fileId)))
                    {
                        var buffer = new byte[65536];
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            stream.Write(buffer, 0, read);
                            done += read;
                            MediaDownloader.Report(new Progress { Status = DownloadStatus.Downloading, BytesDownloaded = done });
                        }
                    }
                    return MediaDownloader.Report(new Progress { Status = DownloadStatus.Completed, BytesDownloaded = done });
                }
                catch (Exception e)
                {
                    return MediaDownloader.Report(new Progress { Status = DownloadStatus.Failed, BytesDownloaded = done, Exception = e });
                }
            }
        }

        public class ListRequest
        {
            private readonly DriveService _service;

            public ListRequest(DriveService service)
            {
                _service = service;
            }

            /// <summary>Only "'&lt;folder id&gt;' in parents" is understood.</summary>
            public string Q { get; set; }

            public string PageToken { get; set; }

            public Data.FileList Execute()
            {
                // A query that is not a parents clause throws NotSupportedException, whereas Drive
                // accepts any query and lists every file when Q is empty; trashed and other
                // filters are never applied.
                var parent = Regex.Match(Q ?? "", @"'([^']*)' in parents");
                if (!parent.Success)
                    throw new NotSupportedException("Only a folder's children are listed: " + Q);
                var folder = _service.Local(parent.Groups[1].Value);
                var root = _service.Local("/");
                // All children come back in one page: NextPageToken is never set and PageToken is
                // ignored, whereas Drive pages large lists.
                return new Data.FileList
                {
                    Items = Directory.GetFileSystemEntries(folder).OrderBy(e => e).Select(e => _service.Describe(e.Substring(root.Length))).ToList(),
                };
            }
        }
    }

    public class Downloader
    {
        public event Action<IDownloadProgress> ProgressChanged;

        internal IDownloadProgress Report(IDownloadProgress progress)
        {
            ProgressChanged?.Invoke(progress);
            return progress;
        }
    }

    internal class Progress : IDownloadProgress
    {
        public DownloadStatus Status { get; set; }
        public long BytesDownloaded { get; set; }
        public Exception Exception { get; set; }
    }
}
