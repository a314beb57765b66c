/*
 * Event payload carrying an access token string, set once at construction and read-only
 * afterwards.
 */
using System;

namespace BelsaLor.Api.ThirdParty.Dropbox
{
    public class DropboxAutoCompleteArgs : EventArgs
    {
        public string AccessToken { get; private set; }

        public DropboxAutoCompleteArgs(string accessToken)
        {
            this.AccessToken = accessToken;
        }
    }
}
