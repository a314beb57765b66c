// Stand-in for the Evernote SDK and the Thrift types it uses, which no registry serves in a form
// that fits (ApacheThrift 0.25 lacks THttpClient): only the members the client calls. The notes of
// an access token are the folder EVERNOTE_STANDIN_ROOT/<token>: notes/<guid>.enml is a note's
// content, resources/<guid>/<file name> a resource. A token with no folder answers AUTH_EXPIRED.
using System;
using System.IO;
using System.Linq;
using Evernote.EDAM.Error;
using Evernote.EDAM.Type;
using Thrift.Protocol;
using ThirdPartyStandIns;

namespace Thrift.Transport
{
    public class THttpClient
    {
        public THttpClient(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }
}

namespace Thrift.Protocol
{
    public class TBinaryProtocol
    {
        public TBinaryProtocol(Thrift.Transport.THttpClient transport)
        {
            Transport = transport;
        }

        public Thrift.Transport.THttpClient Transport { get; }
    }
}

namespace Evernote.EDAM.Error
{
    public enum EDAMErrorCode
    {
        UNKNOWN = 1,
        BAD_DATA_FORMAT = 2,
        PERMISSION_DENIED = 3,
        INTERNAL_ERROR = 4,
        DATA_REQUIRED = 5,
        LIMIT_REACHED = 6,
        QUOTA_REACHED = 7,
        INVALID_AUTH = 8,
        AUTH_EXPIRED = 9,
        DATA_CONFLICT = 10,
        ENML_VALIDATION = 11,
        SHARD_UNAVAILABLE = 12,
    }

    public class EDAMUserException : Exception
    {
        public EDAMUserException(EDAMErrorCode errorCode) : base("Evernote error " + errorCode)
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; }
    }

    public class EDAMSystemException : Exception
    {
        public EDAMSystemException(EDAMErrorCode errorCode) : base("Evernote error " + errorCode)
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; }
    }

    public class EDAMNotFoundException : Exception
    {
        public EDAMNotFoundException(string identifier) : base(identifier + " not found")
        {
        }
    }
}

namespace Evernote.EDAM.Type
{
    public class User
    {
        public int Id { get; set; }
        public string ShardId { get; set; }
    }

    public class Note
    {
        public string Guid { get; set; }
        public string Content { get; set; }
    }

    public class ResourceAttributes
    {
        public string FileName { get; set; }
    }
}

namespace Evernote.EDAM.UserStore
{
    public class AuthenticationResult
    {
        public string AuthenticationToken { get; set; }
        public string NoteStoreUrl { get; set; }
        public long Expiration { get; set; }
        public string WebApiUrlPrefix { get; set; }
        public User User { get; set; }
    }

    public class UserStore
    {
        public class Client
        {
            private readonly TBinaryProtocol _protocol;

            public Client(TBinaryProtocol protocol)
            {
                _protocol = protocol;
            }

            private static string Folder(string token)
            {
                return StandInFolder.ForToken("EVERNOTE_STANDIN_ROOT", token) ?? throw new EDAMUserException(EDAMErrorCode.AUTH_EXPIRED);
            }

            public string getNoteStoreUrl(string authenticationToken)
            {
                Folder(authenticationToken);
                // The URL comes from the transport's host and a fixed shard path, not from a
                // server, and the token only has to name a folder.
                return new Uri(_protocol.Transport.Uri, "/shard/s1/notestore").ToString();
            }

            public User getUser(string authenticationToken)
            {
                // The id is a number below 100000 derived from the folder name's hash, and ShardId
                // is always "s1", rather than the account's stored values.
                return new User { Id = Math.Abs(Path.GetFileName(Folder(authenticationToken)).GetHashCode() % 100000), ShardId = "s1" };
            }
        }
    }
}

namespace Evernote.EDAM.NoteStore
{
    public class NoteStore
    {
        public class Client
        {
            /// <summary>
            /// The protocol is ignored; each call finds its folder from the token alone.
            /// </summary>
            public Client(TBinaryProtocol protocol)
            {
            }

            private static string Folder(string token)
            {
                return StandInFolder.ForToken("EVERNOTE_STANDIN_ROOT", token) ?? throw new EDAMUserException(EDAMErrorCode.AUTH_EXPIRED);
            }

            private static string ResourceFile(string token, string guid)
            {
                var folder = Path.Combine(Folder(token), "resources", guid);
                var file = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
                return file ?? throw new EDAMNotFoundException("Resource.guid");
            }

            public Note getNote(string authenticationToken, string guid, bool withContent, bool withResourcesData, bool withResourcesRecognition, bool withResourcesAlternateData)
            {
                var file = Path.Combine(Folder(authenticationToken), "notes", guid + ".enml");
                if (!File.Exists(file))
                    throw new EDAMNotFoundException("Note.guid");
                // The three resource flags are ignored and the note carries no resource list,
                // unlike Evernote's getNote, which fills the note's resources.
                return new Note { Guid = guid, Content = withContent ? File.ReadAllText(file) : null };
            }

            public ResourceAttributes getResourceAttributes(string authenticationToken, string guid)
            {
                return new ResourceAttributes { FileName = Path.GetFileName(ResourceFile(authenticationToken, guid)) };
            }

            public byte[] getResourceData(string authenticationToken, string guid)
            {
                return File.ReadAllBytes(ResourceFile(authenticationToken, guid));
            }
        }
    }
}
