// Stand-in for DropNet, the Dropbox client library, which no registry serves: only the members the
// client calls. The Dropbox of an access token is the folder DROPBOX_STANDIN_ROOT/<token>; paths
// are "/"-rooted in it. A token with no folder answers 401, as an expired one does. Sign-in is not
// rebuilt: the authorization code is taken as the access token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DropNet.Authenticators;
using DropNet.Exceptions;
using DropNet.Models;
using ThirdPartyStandIns;

namespace DropNet.Authenticators
{
    public enum OAuth2AuthorizationFlow { Code, Token }
}

namespace DropNet.Exceptions
{
    public class DropboxRestException : Exception
    {
        public DropboxRestException(HttpStatusCode statusCode) : base("Dropbox answered " + (int)statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}

namespace DropNet.Models
{
    public enum ThumbnailSize { Small, Medium, Large }

    public class UserLogin
    {
        public string Token { get; set; }
        public string Secret { get; set; }
    }

    public class MetaData
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public bool Is_Dir { get; set; }
        public long Bytes { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string Rev { get; set; }
        public List<MetaData> Contents { get; set; }
    }
}

namespace DropNet
{
    public class DropNetClient
    {
        private readonly string _token;

        public DropNetClient(string apiKey, string appSecret) : this(apiKey, appSecret, null, null)
        {
        }

        public DropNetClient(string apiKey, string appSecret, string userToken) : this(apiKey, appSecret, userToken, null)
        {
        }

        /// <summary>
        /// Only userToken is kept; the key, secret and user secret are ignored, and no request is
        /// signed.
        /// </summary>
        public DropNetClient(string apiKey, string appSecret, string userToken, string userSecret)
        {
            _token = userToken;
        }

        /// <summary>
        /// UseSandbox is stored but nothing here reads it; in DropNet it chooses between the
        /// app-folder root and the full Dropbox root.
        /// </summary>
        public bool UseSandbox { get; set; }

        public string BuildAuthorizeUrl(OAuth2AuthorizationFlow flow, string redirectUri)
        {
            // The flow is ignored and no Dropbox page is involved: the URL is the redirect URI
            // itself with a made-up code.
            return redirectUri + "?code=" + Guid.NewGuid().ToString("N");
        }

        public UserLogin GetAccessToken(string code, string redirectUri)
        {
            return new UserLogin { Token = code };
        }

        private string Local(string path)
        {
            var root = StandInFolder.ForToken("DROPBOX_STANDIN_ROOT", _token);
            if (root == null)
                throw new DropboxRestException(HttpStatusCode.Unauthorized);
            var local = Path.GetFullPath(Path.Combine(root, (path ?? "/").TrimStart('/')));
            if (!local.StartsWith(Path.GetFullPath(root)) || (!File.Exists(local) && !Directory.Exists(local)))
                throw new DropboxRestException(HttpStatusCode.NotFound);
            return local;
        }

        private static MetaData Meta(string root, string local)
        {
            var isDir = Directory.Exists(local);
            var relative = "/" + local.Substring(root.Length).TrimStart('/');
            return new MetaData
            {
                Name = relative == "/" ? "" : Path.GetFileName(local),
                Path = relative,
                Extension = isDir ? "" : Path.GetExtension(local),
                Is_Dir = isDir,
                Bytes = isDir ? 0 : new FileInfo(local).Length,
                ModifiedDate = isDir ? Directory.GetLastWriteTime(local) : File.GetLastWriteTime(local),
                Rev = isDir ? "" : File.GetLastWriteTimeUtc(local).Ticks.ToString("x"),
            };
        }

        public MetaData GetMetaData(string path)
        {
            var local = Local(path);
            var root = Path.GetFullPath(StandInFolder.ForToken("DROPBOX_STANDIN_ROOT", _token)).TrimEnd('/');
            var meta = Meta(root, local);
            if (meta.Is_Dir)
                meta.Contents = Directory.GetFileSystemEntries(local).OrderBy(e => e).Select(e => Meta(root, e)).ToList();
            return meta;
        }

        /// <summary>The bytes from start to end, both included, of that revision.</summary>
        public byte[] GetFile(string path, long startByte, long endByte, string rev)
        {
            var local = Local(path);
            if (!string.IsNullOrEmpty(rev) && File.GetLastWriteTimeUtc(local).Ticks.ToString("x") != rev)
                throw new DropboxRestException(HttpStatusCode.NotFound);
            using (var stream = File.OpenRead(local))
            {
                if (startByte >= stream.Length)
                    return null;
                var buffer = new byte[Math.Min(endByte, stream.Length - 1) - startByte + 1];
                stream.Position = startByte;
                var read = 0;
                while (read < buffer.Length)
                    read += stream.Read(buffer, read, buffer.Length - read);
                return buffer;
            }
        }

        public byte[] GetThumbnail(string path, ThumbnailSize size)
        {
            return StandInFolder.Thumbnail(Local(path), size == ThumbnailSize.Small ? 32 : size == ThumbnailSize.Medium ? 64 : 128);
        }
    }
}
