namespace BelsaLor.Model
{
    /// <summary>
    /// 서버 정보
    /// </summary>
    public class ServerInfoData
    {
        /// <summary>
        /// 라우터 IP
        /// </summary>
        public string RouterServerIp { get; set; }

        /// <summary>
        /// 라우터 Port
        /// </summary>
        public int RouterServerPort { get; set; }

        /// <summary>
        /// Api 도메인
        /// </summary>
        public string ApiDomain { get; set; }
        
        /// <summary>
        /// Api 버전
        /// </summary>
        public string ApiVersion { get; set; }

        /// <summary>
        /// 결제 도메인
        /// </summary>
        public string PaymentDomain { get; set; }

        /// <summary>
        /// 웹페이지 도메인
        /// </summary>
        public string WebDomain { get; set; }

        /// <summary>
        /// Dropbox Key
        /// </summary>
        public string DropboxKey { get; set; }

        /// <summary>
        /// Dropbox Secret
        /// </summary>
        public string DropboxSecret { get; set; }

        /// <summary>
        /// Google Key
        /// </summary>
        public string GoogleKey { get; set; }
        
        /// <summary>
        /// Google Secret
        /// </summary>
        public string GoogleSecret { get; set; }

        /// <summary>
        /// Evernote Key
        /// </summary>
        public string EvernoteKey { get; set; }

        /// <summary>
        /// Evernote Secret
        /// </summary>
        public string EvernoteSecret { get; set; }

        /// <summary>
        /// Evernote Sandbox
        /// </summary>
        public bool? EvernoteSandbox { get; set; }

        /// <summary>
        /// Twitter Key
        /// </summary>
        public string TwitterKey { get; set; }

        /// <summary>
        /// Twitter Secret
        /// </summary>
        public string TwitterSecret { get; set; }

    }
}
