/*
 * Asks for a password before a delete. The box is checked for emptiness on focus loss and on the
 * delete button, and the dialog closes with DialogResult true only when the check passes, after
 * which the caller reads Password.
 */
using System.Collections.Generic;
using System.Windows;
using BelsaLor.Localization;
using BelsaLor.Utils;

namespace BelsaLor.Dlg.Environment
{
    public partial class PasswordConfirmDlg
    {
        public PasswordConfirmDlg()
        {
            InitializeComponent();
        }

        public string Password
        {
            // Reads the box directly, so it returns whatever is typed when the caller reads it.
            get { return InputPassword.Password; }
        }

        private bool DoCheckValidationPassword()
        {
            return CheckUtil.Instance.DoCheckPasswordBox(InputPassword, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>()
            {
                { CheckUtil.CheckList.Empty, Localize.s28_dialog_error_typein_password }
            });
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!DoCheckValidationPassword())
            {
                return;
            }

            DialogResult = true;
            Close();
        }

        private void InputPassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationPassword();
        }
    }
}
