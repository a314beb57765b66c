/*
 * Runs the OAuth sign-in for Evernote inside a browser window and exposes the resulting access
 * token through AuthToken. Loading the window fetches a request token and navigates to the
 * authorize page. Each completed navigation is then checked for the callback address, and its
 * verifier is exchanged, together with the stored request token, for an access token. Every
 * handled outcome ends by setting DialogResult and closing, so callers should read AuthToken only
 * after a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Codeplex.OAuth;
using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;
using BelsaLor.Env;
using BelsaLor.Utils;

namespace BelsaLor.Api.ThirdParty.Evernote
{
    public partial class EvernoteAuthDlg : WebBrowserWindow
    {
        private const string CallbackUrl = "https://www.belsalor.com/oauth";
        private readonly string _baseUrl = EnvServer.Instance.EvernoteSandbox ? "https://sandbox.evernote.com" : "https://www.evernote.com";
        /// <summary>
        /// Set when the window loads and read when the callback arrives, because the access-token
        /// exchange needs the same request token that built the authorize page.
        /// </summary>
        private RequestToken _requestToken;
        public string AuthToken { get; set; }

        public EvernoteAuthDlg()
        {
            InitializeComponent();

        }

        private void EvernoteAuthDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            var authorizer = new OAuthAuthorizer(EnvServer.Instance.EvernoteKey, EnvServer.Instance.EvernoteSecret);
            var res = authorizer.GetRequestToken(_baseUrl + "/oauth", new Parameter("oauth_callback", CallbackUrl));
                        
            res.Select(token => token.Token).Subscribe(token =>
            {
                _requestToken = token;
                var url = authorizer.BuildAuthorizeUrl(_baseUrl + "/OAuth.action", token);
                // The Rx callbacks go through the browser's dispatcher because Navigate,
                // DialogResult and Close belong to the window's thread.
                WebBrowser.Dispatcher.Invoke((() => WebBrowser.Navigate(new Uri(url))));
            }, exception => WebBrowser.Dispatcher.Invoke((() => { DialogResult = false; Close(); })));
        }

        private void WebBrowser_OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            // Pages of the provider's own sign-in flow pass through untouched; only a navigation
            // to the callback address is parsed.
            if (!e.Uri.ToString().StartsWith(CallbackUrl))
            {
                return;
            }

            // The whole address is split, so the first key keeps the path. For an address ending
            // in ?oauth_token=a&oauth_verifier=b, the keys are the full prefix ending in
            // oauth_token, and oauth_verifier. Only parameters after the first can therefore be
            // found by their bare name.
            var uriParams = e.Uri.ToString().Split('&').Select(s => s.Split('=')).ToDictionary(s => s.First(), s => s.Last());

            if (!uriParams.ContainsKey("oauth_verifier"))
            {
                return;
            }

            var verifier = uriParams["oauth_verifier"];

            var authorizer = new OAuthAuthorizer(EnvServer.Instance.EvernoteKey, EnvServer.Instance.EvernoteSecret);
            var res = authorizer.GetAccessToken(_baseUrl + "/oauth", _requestToken, verifier);
            res.Subscribe(res2 =>
            {
                var data = new AuthenticationResult();
                try
                {
                    data.AuthenticationToken = Uri.UnescapeDataString(res2.Token.Key);
                    // A missing extra field throws KeyNotFoundException and a number that does not
                    // parse FormatException; either closes the dialog with DialogResult false, and
                    // AuthToken stays unset.
                    data.NoteStoreUrl = Uri.UnescapeDataString(res2.ExtraData["edam_noteStoreUrl"].First());
                    data.Expiration = long.Parse(res2.ExtraData["edam_expires"].First());
                    data.WebApiUrlPrefix = Uri.UnescapeDataString(res2.ExtraData["edam_webApiUrlPrefix"].First());
                    data.User = new User { Id = int.Parse(res2.ExtraData["edam_userId"].First()) };

                    // Only the access token leaves the dialog; the other fields are parsed just to
                    // check that the reply is complete.
                    AuthToken = data.AuthenticationToken;
                    WebBrowser.Dispatcher.Invoke((() =>
                    {
                        DialogResult = true;
                        Close();
                    }));
                }
                catch (Exception exception) when (exception is KeyNotFoundException || exception is FormatException)
                {
                    WebBrowser.Dispatcher.Invoke((() =>
                    {
                        DialogResult = false;
                        Close();
                    }));
                }
            }, exception => WebBrowser.Dispatcher.Invoke((() => { DialogResult = false; Close(); })));
        }
    }
}
