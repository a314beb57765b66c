/*
 * Tests IMAP credentials by opening a client with LOGIN authentication and disposing of it at
 * once. Any exception thrown while connecting or signing in is reported as false.
 */
namespace BelsaLor.Utils
{
    using System;

    using S22.Imap;

    public static class ImapUtil
    {
        /// <summary>
        /// Whether the mail server takes the account's sign-in.
        /// </summary>
        public static bool CanConnect(string host, int port, string account, string password, bool ssl)
        {
            try
            {
                using (new ImapClient(host, port, account, password, AuthMethod.Login, ssl))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
