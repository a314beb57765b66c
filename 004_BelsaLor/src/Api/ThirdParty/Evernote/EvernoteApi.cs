using Evernote.EDAM.NoteStore;
using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;
using System;
using BelsaLor.Env;
using BelsaLor.Utils;
using Thrift.Protocol;
using Thrift.Transport;

namespace BelsaLor.Api.ThirdParty.Evernote
{
    /// <summary>
    /// 이버노트 API
    /// </summary>
    public class EvernoteApi
    {
        /// <summary>
        /// Every store call sends this token.
        /// </summary>
        private readonly string _authToken;
        private readonly string _linkBaseUrl;
        /// <summary>
        /// The EvernoteSandbox setting picks the sandbox or production host. It is read once, at
        /// construction.
        /// </summary>
        private readonly string _evernoteHost = EnvServer.Instance.EvernoteSandbox ? "sandbox.evernote.com" : "www.evernote.com";
        private readonly UserStore.Client _userStore;
        private readonly NoteStore.Client _noteStore;

        public EvernoteApi(string authToken)
        {
            _authToken = authToken;

            // Set up the UserStore client
            Uri userStoreUri = new Uri("https://" + _evernoteHost + "/edam/user");

            // Evernote's Thrift endpoints use the binary protocol over HTTPS, one client per
            // store.
            THttpClient userStoreTransport = new THttpClient(userStoreUri);
            TBinaryProtocol userStoreProtocol = new TBinaryProtocol(userStoreTransport);
            _userStore = new UserStore.Client(userStoreProtocol);

            // Set up the NoteStore client
            string noteStoreUrl = _userStore.getNoteStoreUrl(_authToken);
            // The note store URL is specific to each user, so it must be fetched with the token
            // before any note call. The constructor makes three network calls and throws on auth
            // failure.
            THttpClient noteStoreTransport = new THttpClient(new Uri(noteStoreUrl));
            TBinaryProtocol noteStoreProtocol = new TBinaryProtocol(noteStoreTransport);
            _noteStore = new NoteStore.Client(noteStoreProtocol);
            User user = _userStore.getUser(_authToken);
            _linkBaseUrl = string.Format("{0}/shard/{1}/nl/{2}", _evernoteHost, user.ShardId, user.Id);
        }

        /// <summary>
        /// 컨텐츠의 원문 XML을 획득
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public string GetContent(string guid)
        {
            // The flags ask for the content only, without resources, recognition or alternate
            // data.
            var note = _noteStore.getNote(_authToken, guid, true, false, false, false);
            return note.Content;
        }

        /// <summary>
        /// 리소스의 속성 정보를 획득
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public ResourceAttributes GetResourceAttributes(string guid)
        {
            return _noteStore.getResourceAttributes(_authToken, guid);
        }

        /// <summary>
        /// 리소스(PDF 등)의 바이너리 데이터를 획득
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public byte[] DownloadResource(string guid)
        {
            return _noteStore.getResourceData(_authToken, guid);
        }

        /// <summary>
        /// 웹 클라이언트에서 컨텐츠의 URL을 획득
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public string GetNoteUrl(string guid)
        {
            return string.Format("https://{0}/{1}", _linkBaseUrl, guid);
        }

      
    }
}
