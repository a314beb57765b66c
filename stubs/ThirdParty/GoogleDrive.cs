// Stand-in for the Google Drive client library (Google.Apis.Drive.v2), which no registry serves:
// only what the client's DriveApis calls. The Drive of an access token is the folder
// GOOGLEDRIVE_STANDIN_ROOT/<token>; a file's id is its path below that folder ("/" is the root). A
// token with no folder fails as Google's token endpoint does, with a TokenResponseException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Auth.OAuth2.Responses;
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
        public string ParentId { get; set; }
    }
}

namespace Google.Apis.Drive.v2
{
    public class DriveService
    {
        public const string FolderMimeType = "application/vnd.google-apps.folder";
        private readonly string _root;

        public DriveService(string accessToken)
        {
            _root = StandInFolder.ForToken("GOOGLEDRIVE_STANDIN_ROOT", accessToken);
            if (_root == null)
                throw new TokenResponseException(new TokenErrorResponse { Error = "invalid_grant", ErrorDescription = "Token has been expired or revoked." });
            _root = Path.GetFullPath(_root).TrimEnd('/');
        }

        private string Local(string id)
        {
            var local = Path.GetFullPath(Path.Combine(_root, (id ?? "/").TrimStart('/')));
            if (!local.StartsWith(_root) || (!System.IO.File.Exists(local) && !Directory.Exists(local)))
                throw new FileNotFoundException("File not found: " + id);
            return local;
        }

        public Data.File Get(string id)
        {
            var local = Local(id).TrimEnd('/');
            var isFolder = Directory.Exists(local);
            var path = "/" + local.Substring(_root.Length).TrimStart('/');
            return new Data.File
            {
                Id = path,
                Title = path == "/" ? "" : Path.GetFileName(local),
                MimeType = isFolder ? FolderMimeType : System.Web.MimeMapping.GetMimeMapping(local),
                FileSize = isFolder ? (long?)null : new FileInfo(local).Length,
                FileExtension = isFolder ? null : Path.GetExtension(local).TrimStart('.'),
                ModifiedDate = isFolder ? Directory.GetLastWriteTime(local) : System.IO.File.GetLastWriteTime(local),
                ParentId = path == "/" ? null : "/" + Path.GetDirectoryName(local).Substring(_root.Length).TrimStart('/'),
            };
        }

        public IList<Data.File> List(string folderId)
        {
            return Directory.GetFileSystemEntries(Local(folderId)).OrderBy(e => e)
                .Select(e => Get(e.Substring(_root.Length))).ToList();
        }

        /// <summary>Copies the file's content to the stream, reporting the bytes done so far.</summary>
        public void Download(string id, Stream output, Action<long> progress)
        {
            using (var input = System.IO.File.OpenRead(Local(id)))
            {
                var buffer = new byte[65536];
                long done = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    progress?.Invoke(done);
                }
            }
        }

        public byte[] Thumbnail(string id)
        {
            return StandInFolder.Thumbnail(Local(id), 220);
        }
    }
}
