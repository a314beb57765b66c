/*
 * Collects an IMAP server, port, account and password, checks each box when it loses focus and
 * again on OK, then tests a connection off the UI thread. On success it stores an encrypted key
 * built from the inputs in AuthKey and closes with DialogResult true. On failure the dialog stays
 * open and shows an error message.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using BelsaLor.Controls;
using BelsaLor.Localization;
using BelsaLor.Utils;
using KMSCC.Network;
using System.Reactive.Linq;

namespace BelsaLor.Dlg.Environment
{
    public partial class ImapRegistrationDlg : IndicatorWindow
    {
        /// <summary>
        /// Set only after a successful connection test, so it stays null if the test fails or the
        /// dialog is cancelled.
        /// </summary>
        public string AuthKey { get; private set; }

        public ImapRegistrationDlg()
        {
            InitializeComponent();
        }

        private void InputImap_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckServerAddress();
        }

        private void InputPort_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckPort();
        }

        private void InputAccount_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckAccount();
        }

        private void InputPassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckPassword();
        }

        private void InputPort_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space and IME-composed keystrokes are swallowed at key-down, working alongside the
            // digit-only filter on text input below.
            if (e.Key == Key.Space || e.Key == Key.ImeProcessed)
            {
                e.Handled = true;
            }
        }

        private void InputPort_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {   
                e.Handled = true;
                return;
            }

            // Any non-digit character rejects the whole composed text: "993" is accepted, "9a" is
            // rejected.
            var regex = new Regex("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first one that returns false, so later boxes
            // are not checked on that click.
            if (!DoCheckServerAddress() || !DoCheckPort() || !DoCheckAccount() || !DoCheckPassword())
            {
                return;
            }
            DoCheckConnection();
        }

        private bool DoCheckServerAddress()
        {

            return CheckUtil.Instance.DoCheckInputBox(InputImap, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>
            {   
                { CheckUtil.CheckList.Empty, Localize.s20_dialog_error_IMAP_server }
            });
        }

        private bool DoCheckPort()
        {
            return CheckUtil.Instance.DoCheckInputBox(InputPort, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>
            {   
                { CheckUtil.CheckList.Empty, Localize.s20_dialog_error_IAMP_port }
            });
        }

        private bool DoCheckAccount()
        {
            return CheckUtil.Instance.DoCheckInputBox(InputAccount, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>
            {   
                { CheckUtil.CheckList.Empty, Localize.s20_dialog_error_IMAP_mail_account }
            });
        }

        private bool DoCheckPassword()
        {
            return CheckUtil.Instance.DoCheckPasswordBox(InputPassword, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>
            {   
                { CheckUtil.CheckList.Empty, Localize.s20_dialog_error_mail_password }
            });
        }

        private void DoCheckConnection()
        {
            var address = InputImap.Text;
            var port = InputPort.Text;
            var account = InputAccount.Text;
            var password = InputPassword.Password;
            // IsChecked is nullable, and an indeterminate (null) state counts as no SSL.
            var ssl = CheckSsl.IsChecked.HasValue && CheckSsl.IsChecked.Value;

            ShowLoadingIndicator(Localize.s20_dialog_text_connecting);

            Observable.Start(() =>
            {
                // Waits half a second on the background thread before the attempt, while the
                // loading indicator is already showing.
                System.Threading.Thread.Sleep(500);

                // A false result, or a port that Convert cannot turn into an int, raises an
                // exception here and ends in the error handler below.
                var result = ImapUtil.CanConnect(address, Convert.ToInt32(port), account, password, ssl);
                if (!result)
                {
                    throw new Exception("connect fail");
                }

                // auth key 생성
                var param = string.Format("{0}[[0308]]{1}[[0308]]{2}[[0308]]{3}[[0308]]{4}",
                    address,
                    port,
                    account,
                    password,
                    ssl ? "true" : "false");

                // The string above holds address, port, account, password and the "true"/"false"
                // SSL flag in that order, joined by a fixed separator, so it can be split back in
                // the same order after decryption.
                AuthKey = KMSParam.AESEncrypt128(param);
            })
            .ObserveOnDispatcher()
            .Subscribe(result =>
            {
                // ObserveOnDispatcher runs both handlers on the UI thread, where they can hide the
                // indicator, set DialogResult and close the window.
                HideIndicator();

                DialogResult = true;
                Close();
            }, exception =>
            {
                HideIndicator();

                // Addresses containing "gmail.com" get their own failure text, and all other
                // addresses get the generic connection failure.
                Controls.Message.MsgBox.Show(address.Contains("gmail.com") ? Localize.s20_dialog_text_gmail_failed : Localize.s20_dialog_text_connecting_failed);
            });
        }
    }
}
