// Stand-in for Codeplex.OAuth (ReactiveOAuth), which no registry serves: only what the Evernote
// sign-in calls. Sign-in is an outside service and is not rebuilt: a request token is made up, and
// the verifier the sign-in page returns is taken as the access token.
using System;
using System.Linq;
using System.Reactive.Linq;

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
            var extra = new[] { "edam_userId=1", "edam_expires=" + DateTimeOffset.UtcNow.AddYears(1).ToUnixTimeMilliseconds() }
                .Select(p => p.Split('=')).ToLookup(p => p[0], p => p[1]);
            return Observable.Return(new TokenResponse<AccessToken>(new AccessToken(verifier, ""), extra));
        }
    }
}
