/*
 * Runs a Dropbox OAuth2 code-flow sign-in in an embedded browser and reports the resulting access
 * token through events. Loading the dialog creates the client that the navigation handler later
 * uses, so the load step must come first.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Navigation;
using BelsaLor.Env;
using System.Web;

namespace BelsaLor.Api.ThirdParty.Dropbox
{
    /// <summary>
    /// Dropbox 인증용 다이얼로그.
    /// </summary>
    public partial class DropBoxAuthDlg 
    {
        /// <summary>
        /// The token exchange must send the same redirect address as the authorize URL, and Dropbox
        /// appends the code to it.
        /// </summary>
        private const string RedirectUri = "https://oauth-redirect.example/oauth";                       
        private DropNet.DropNetClient _client;                                                      // Dropbox 클라이언트.

        /// <summary>
        ///     인증완료 델리게이트.
        /// </summary>
        public delegate void DropboxAuthCompleteDelegate(object sender, DropboxAutoCompleteArgs e);
        public event DropboxAuthCompleteDelegate AuthComplete;

        /// <summary>
        ///     인증실패 델리게이트.
        /// </summary>
        public delegate void DropboxAuthFailDelegate(object sender, EventArgs e);
        public event DropboxAuthFailDelegate AuthFail;

        public DropBoxAuthDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Dropbox 인증창을 로드한다.
        /// </summary>
        private void DropBoxAuthDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            _client = new DropNet.DropNetClient(EnvServer.Instance.DropboxKey, EnvServer.Instance.DropboxSecret);
            _client.UseSandbox = false;

            var url = _client.BuildAuthorizeUrl(DropNet.Authenticators.OAuth2AuthorizationFlow.Code, RedirectUri);
            WebBrowser.Navigate(url);
        }

        /// <summary>
        ///     네비게이션이 일어났을때.
        /// </summary>
        private void WebBrowser_OnNavigated(object sender, NavigationEventArgs e)
        {
            // Every page the browser reaches passes through here, and only a URL whose query
            // carries a code goes on, e.g. "?code=abc" gives "abc".
            NameValueCollection query = HttpUtility.ParseQueryString(e.Uri.Query);
            if (query["code"] == null)
                return;

            var code = query["code"];

            try
            {
                // access token을 얻어낸다.
                var token = _client.GetAccessToken(code, RedirectUri).Token;

                if (AuthComplete != null)
                    AuthComplete(this, new DropboxAutoCompleteArgs(token));
            }
            catch
            {
                // Any exception lands here, whether from the exchange or from an AuthComplete
                // handler.
                if (AuthFail != null)
                    AuthFail(this, new EventArgs());
            }

            // The result is true on both success and failure, so callers tell them apart only
            // through the events.
            DialogResult = true;
            Close();
        }
    }
}
