/*
 * Turns a device kind into a sign-in flow. The factory picks the subclass, Certify runs that
 * service's sign-in, and the outcome arrives through AuthComplete with the auth key or through
 * AuthFail, optionally with the exception. Dropbox, Evernote and the mail server each show a modal
 * dialog, while Google Drive signs in through the browser on a worker task and reports back on the
 * UI thread. Subscribe to both events before calling Certify, because the dialog flows raise them
 * before it returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Util.Store;
using BelsaLor.Api.ThirdParty.Dropbox;
using BelsaLor.Api.ThirdParty.Evernote;
using BelsaLor.Dlg.Environment;
using BelsaLor.Enums;
using BelsaLor.Env;

namespace BelsaLor.Tasks.Auth
{
    /// <summary>
    /// Signs in to a cloud or mail service of a device kind and hands on its auth key.
    /// </summary>
    public abstract class Authentication
    {
        public event EventHandler<AuthEventArgs> AuthComplete;

        public event EventHandler<AuthEventArgs> AuthFail;

        protected Authentication(DeviceKind kind)
        {
            Kind = kind;
        }

        public DeviceKind Kind { get; private set; }

        public abstract void Certify();

        protected void Complete(string authKey)
        {
            // With no subscriber the event is simply not raised, and the key is lost.
            AuthComplete?.Invoke(this, new AuthEventArgs(Kind, authKey));
        }

        protected void Fail(Exception exception = null)
        {
            AuthFail?.Invoke(this, exception == null ? new AuthEventArgs(Kind) : new AuthEventArgs(Kind, exception));
        }

        public static class AuthenticationFactory
        {
            public static Authentication CreateAuthentication(DeviceKind kind)
            {
                switch (kind)
                {
                    case DeviceKind.Dropbox:
                        return new DropboxAuthentication();
                    case DeviceKind.GoogleDrive:
                        return new GoogleDriveAuthentication();
                    case DeviceKind.Evernote:
                        return new EvernoteAuthentication();
                    case DeviceKind.Imap:
                        return new ImapAuthentication();
                    default:
                        // Any other kind, such as Windows or Android, has no sign-in here and
                        // throws.
                        throw new NotSupportedException("No sign-in for " + kind);
                }
            }
        }
    }

    public class DropboxAuthentication : Authentication
    {
        public DropboxAuthentication() : base(DeviceKind.Dropbox)
        {
        }

        public override void Certify()
        {
            var dlg = new DropBoxAuthDlg();
            dlg.AuthComplete += (sender, args) =>
            {
                // The dialog is closed before reporting, so handlers run after it is gone; failure
                // keeps the same order.
                dlg.Close();
                Complete(args.AccessToken);
            };
            dlg.AuthFail += (sender, args) =>
            {
                dlg.Close();
                Fail();
            };
            dlg.ShowDialog();
        }
    }

    public class EvernoteAuthentication : Authentication
    {
        public EvernoteAuthentication() : base(DeviceKind.Evernote)
        {
        }

        public override void Certify()
        {
            var dlg = new EvernoteAuthDlg();
            // A dialog closed with OK but no token still counts as a failure, so Complete never
            // receives an empty key; the mail registration below follows the same rule.
            if (dlg.ShowDialog() == true && !string.IsNullOrEmpty(dlg.AuthToken))
                Complete(dlg.AuthToken);
            else
                Fail();
        }
    }

    public class ImapAuthentication : Authentication
    {
        public ImapAuthentication() : base(DeviceKind.Imap)
        {
        }

        public override void Certify()
        {
            var dlg = new ImapRegistrationDlg();
            if (dlg.ShowDialog() == true && !string.IsNullOrEmpty(dlg.AuthKey))
                Complete(dlg.AuthKey);
            else
                Fail();
        }
    }

    /// <summary>
    /// Google's own sign-in (in the browser); the refresh token is the device's auth key.
    /// </summary>
    public class GoogleDriveAuthentication : Authentication
    {
        public GoogleDriveAuthentication() : base(DeviceKind.GoogleDrive)
        {
        }

        public override void Certify()
        {
            var secrets = new ClientSecrets { ClientId = EnvServer.Instance.GoogleKey, ClientSecret = EnvServer.Instance.GoogleSecret };
            var store = new FileDataStore(Path.Combine(EnvConfigCommon.Instance.CommonEnvFolder, "GoogleDrive"), true);
            // A fresh random user id each time means the file store holds no earlier token under
            // that key, so every call asks the user to sign in.
            Task.Run(() => GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, new[] { "https://www.googleapis.com/auth/drive.readonly" },
                    Guid.NewGuid().ToString("N"), CancellationToken.None, store))
                .ContinueWith(task => Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only a faulted task reports failure, with the innermost exception instead of
                    // the aggregate wrapper.
                    if (task.IsFaulted)
                        Fail(task.Exception.GetBaseException());
                    else
                        Complete(task.Result.Token.RefreshToken);
                }));
        }
    }
}
