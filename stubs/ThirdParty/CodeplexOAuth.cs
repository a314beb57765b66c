// Stand-in for Codeplex.OAuth (ReactiveOAuth), which no registry serves: only what the Evernote
// sign-in calls. Sign-in is an outside service and is not rebuilt: a request token is made up, and
// the verifier the sign-in page returns is taken as the access token. Its extra data (note store,
// web API prefix, user id) is asked of the Evernote stand-in's user store at the token URL's host,
// which refuses a token with no folder; it expires a year from now.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Evernote.EDAM.UserStore;
using Thrift.Protocol;
using Thrift.Transport;

namespace Codeplex.OAuth
{
    public class Parameter
    {
        public Parameter(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public object Value { get; }
    }

    public class RequestToken
    {
        public RequestToken(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        public string Key { get; }
        public string Secret { get; }
    }

    public class AccessToken
    {
        public AccessToken(string key, string secret)
        {
            Key = key;
            Secret = secret;
        }

        public string Key { get; }
        public string Secret { get; }
    }

    public class TokenResponse<T>
    {
        public TokenResponse(T token, ILookup<string, string> extraData)
        {
            Token = token;
            ExtraData = extraData;
        }

        public T Token { get; }
        public ILookup<string, string> ExtraData { get; }
    }

    public class OAuthAuthorizer
    {
        public OAuthAuthorizer(string consumerKey, string consumerSecret)
        {
        }

        public IObservable<TokenResponse<RequestToken>> GetRequestToken(string requestTokenUrl, params Parameter[] parameters)
        {
            var token = new RequestToken(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
            return Observable.Return(new TokenResponse<RequestToken>(token, new string[0].ToLookup(s => s)));
        }

        public string BuildAuthorizeUrl(string authorizeUrl, RequestToken requestToken)
        {
            return authorizeUrl + "?oauth_token=" + Uri.EscapeDataString(requestToken.Key);
        }

        public IObservable<TokenResponse<AccessToken>> GetAccessToken(string accessTokenUrl, RequestToken requestToken, string verifier)
        {
            return Observable.Start(() =>
            {
                var userStore = new UserStore.Client(new TBinaryProtocol(new THttpClient(new Uri(accessTokenUrl))));
                var noteStoreUrl = userStore.getNoteStoreUrl(verifier);
                var extra = new Dictionary<string, string>
                {
                    ["edam_noteStoreUrl"] = noteStoreUrl,
                    ["edam_webApiUrlPrefix"] = noteStoreUrl.Substring(0, noteStoreUrl.LastIndexOf('/') + 1),
                    ["edam_userId"] = userStore.getUser(verifier).Id.ToString(),
                    ["edam_expires"] = DateTimeOffset.UtcNow.AddYears(1).ToUnixTimeMilliseconds().ToString(),
                }.ToLookup(p => p.Key, p => Uri.EscapeDataString(p.Value));
                return new TokenResponse<AccessToken>(new AccessToken(verifier, ""), extra);
            });
        }
    }
}
