/*
 * Validates the current password, the new password and its repeat, then asks the WAS to change the
 * password. The dialog closes only after the WAS accepts the change; field errors and WAS errors
 * leave it open for another try.
 */
namespace BelsaLor.Dlg.Environment
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    using BelsaLor.Api.Was;
    using BelsaLor.Controls.Message;
    using BelsaLor.Localization;
    using BelsaLor.Utils;

    /// <summary>
    /// Changes the account's password; the WAS refuses a wrong current password.
    /// </summary>
    public partial class PasswordChangeDlg : Window
    {
        public PasswordChangeDlg()
        {
            InitializeComponent();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A single & is used instead of &&, so both boxes are always checked and each shows
            // its own error at the same time.
            var valid = CheckUtil.Instance.DoCheckPasswordBox(InputPassword, CheckUtil.CheckList.Empty,
                            new Dictionary<CheckUtil.CheckList, string> { { CheckUtil.CheckList.Empty, Localize.s28_dialog_error_typein_password } })
                        & CheckUtil.Instance.DoCheckPasswordBox(InputNewPassword, CheckUtil.CheckList.PasswordLength | CheckUtil.CheckList.PasswordInvalidChar,
                            new Dictionary<CheckUtil.CheckList, string>
                            {
                                { CheckUtil.CheckList.Empty, Localize.s28_dialog_error_typein_password },
                                { CheckUtil.CheckList.PasswordLength, Localize.s28_dialog_error_password_available }
                            });
            if (!valid)
                return;
            // The mismatch is checked only after both boxes pass, and it is flagged on the repeat
            // box.
            if (InputNewPassword.Password != InputRePassword.Password)
            {
                CheckUtil.Instance.SetAttachedProperty(InputRePassword, false, Localize.s28_dialog_error_no_match_password);
                return;
            }

            try
            {
                // The dialog result is set only if the call returns; any exception shows the WAS
                // error and keeps the dialog open.
                WasApi.Instance.UpdatePassword(InputPassword.Password, InputNewPassword.Password);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MsgBox.ShowWasError(ex);
            }
        }
    }
}
