/*
 * Deletes the user's account after a password check, then removes local session data, stops
 * background processes, starts the uninstaller and closes the app. Local cleanup runs only after
 * AccountDrop returns without throwing. A WasApiException shows its own message, and any other
 * error shows a generic one.
 */
using AppFramework.Utils;
using log4net;
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using BelsaLor.Api.Was;
using BelsaLor.Controls.Message;
using BelsaLor.Env;
using BelsaLor.Exceptions;
using BelsaLor.Localization;
using BelsaLor.Utils;
using WpfBaseLibrary.Util;

namespace BelsaLor.Dlg.Environment
{
    public partial class DeleteAccountDlg
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public DeleteAccountDlg()
        {
            InitializeComponent();
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new PasswordConfirmDlg();
            // Only a true result proceeds; false or null cancels.
            var isDialogResult = dlg.ShowDialog(this);
            if (isDialogResult != true)
                return;

            DoDropAccount(dlg.Password);
        }

        private void DoDropAccount(string password)
        {
            try
            {
                // If this throws, DoDeleteSession is skipped, so local files and the running app
                // stay as they are.
                WasApi.Instance.AccountDrop(password);
                DoDeleteSession();
            }
            catch (WasApiException e)
            {
                MsgBox.Show(e.ErrorMessage);
            }
            catch (Exception)
            {
                MsgBox.Show(Localize.s99_err_common);
            }
        }

        private void DoDeleteSession()
        {
            // The session key file lives in the common folder, while the app folder is per user.
            var sessionFileName = $"{EnvConfigCommon.Instance.CommonEnvFolder}\\session.apikey";
            var appFolder = EnvConfigUser.Instance.AppEnvFolder;

            // Both deletions share one try, so if the session file can't be deleted the app folder
            // is left. Either way the steps below still run.
            try
            {
                if (File.Exists(sessionFileName))
                    File.Delete(sessionFileName);

                // Recursive delete removes the folder with all its contents; a missing folder
                // throws, and that is logged.
                Directory.Delete(appFolder, true);
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }

            ((App)Application.Current).AllBelsaLorBackProcessKill();

            // The uninstaller is looked for in the start folder. If it fails to start, the error
            // is logged and the app still closes.
            var fullName = $"{FolderUtil.GetStartFolderPath()}\\uninst.exe";
            try
            {
                Process.Start(fullName);
            }
            catch (Exception e) 
            {
                LogUtil.Error(Logger, e.Message, e);
            }

            ((App)Application.Current).SystemClose();
        }
    }
}
