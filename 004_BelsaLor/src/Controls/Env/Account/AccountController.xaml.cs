/*
 * Shows the signed-in account on the account settings panel and handles its actions. The email is
 * filled once at construction. The plan text and the premium button label are rebuilt from
 * SharedData on Loaded, and again after the premium payment dialog returns, so a purchase appears
 * without reloading the control. Sign-out asks for confirmation, ends the server session, removes
 * the local key file and restarts the application, while password change and account deletion only
 * open their dialogs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelsaLor.Localization;
using BelsaLor.Utils;
using System.IO;
using WpfBaseLibrary.Util;


namespace BelsaLor.Controls.Env.Account
{
    public partial class AccountController : UserControl
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public AccountController()
        {
            InitializeComponent();

            InitEmail();
        }

        private void InitEmail()
        {
            try
            {
                // A failure reading the shared account data is logged and leaves the text block as
                // the XAML defines it, so construction still completes.
                EmailTextBlock.Text = BelsaLor.Env.SharedData.Instance.AccountInfoData.Email;
            }
            catch (Exception ex)
            {
                LogUtil.Error(Logger, ex.Message, ex);
            }
        }

        private void LogoutButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes continues; No or closing the box leaves the user signed in.
            if (Message.MsgBox.Show(Localize.s26_dialog_title_signout, Localize.s26_dialog_text_signout,
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // DoLogout catches and logs its own errors, so the restart below runs even when the
            // server call or the file delete failed.
            DoLogout();

            ((App) Application.Current).Restart();
        }

        /// <summary>
        /// The key file path is built before the try blocks so that the finally step can delete the
        /// file whatever the server logout does.
        /// </summary>
        private void DoLogout()
        {
            //
            // clear api key
            //
            var apiKeyFilePath = String.Format("{0}\\{1}", BelsaLor.Env.EnvConfigCommon.Instance.CommonEnvFolder, "session.apikey");
            try
            {
                // The local session file is deleted even when the server logout throws; the error
                // is logged below.
                try
                {
                    Api.Was.WasApi.Instance.Logout();
                }
                finally
                {
                    if (File.Exists(apiKeyFilePath))
                    {
                        File.Delete(apiKeyFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Error(Logger, ex.Message, ex);
            }
        }

        private void PremiumButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The account info is read again once the payment dialog returns, so an upgrade or
            // extension is reflected in the description and button label.
            WindowUtil.ShowDialog(new Dlg.Environment.PremiumPaymentDlg(), Window.GetWindow(this));

            //
            // Reload
            //
            InitAccountDesc();
        }

        private void ChangePasswordButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowUtil.ShowDialog(new Dlg.Environment.PasswordChangeDlg(), Window.GetWindow(this));
        }

        private void AccountDeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            WindowUtil.ShowDialog(new Dlg.Environment.DeleteAccountDlg(), Window.GetWindow(this));
        }

        private void AccountController_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitAccountDesc();
        }

        private void InitAccountDesc()
        {
            try
            {
                // An expired account is shown as free with an upgrade button; otherwise the expiry
                // date is shown with an extend button.
                if (BelsaLor.Env.SharedData.Instance.AccountInfoData.IsExpired)
                {
                    AccountDesc.Text = Localize.s26_text_account_free;
                    PremiumButton.Content = Localize.s26_btn_upgrade_premium;
                }
                else
                {
                    // The quoted slashes make the date read month/day/year with literal slashes,
                    // whatever date separator the current culture uses.
                    AccountDesc.Text =
                        string.Format(Localize.s26_text_account_premium,
                            BelsaLor.Env.SharedData.Instance.AccountInfoData.ExpireDate.ToString("MM'/'dd'/'yyyy"));
                    PremiumButton.Content = Localize.s26_btn_extend_premium;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error(Logger, e.Message, e);
            }
        }
    }
}
