/*
 * Registers a new account with the WAS from the sign-up view's email and password, sending the
 * current region and the installed UI language. Success moves on to the sign-in window and closes
 * this one, and cancelling goes back to the tutorial.
 */
namespace BelsaLor.Dlg.Login
{
    using System;
    using System.Windows;

    using BelsaLor.Api.Was;
    using BelsaLor.Controls.Login.Model;
    using BelsaLor.Controls.Message;
    using BelsaLor.Utils;

    /// <summary>
    /// Sign-up: registers the account in the user's locale, then goes on to sign-in.
    /// </summary>
    public partial class RegistUserDlg : Window
    {
        public RegistUserDlg()
        {
            InitializeComponent();
        }

        private void RegistControl_OnRegist(object sender, RegistArgs e)
        {
            try
            {
                WasApi.Instance.Registration(e.Email, e.Password, LocaleUtil.GetIsoTwoLetterRegionName(), LocaleUtil.GetInstalledLocale());
            }
            catch (Exception ex)
            {
                MsgBox.ShowWasError(ex);
                // A failed registration keeps this window open so the user can correct the input
                // and try again.
                return;
            }

            new LoginDlg().Show();
            Close();
        }

        private void RegistControl_OnCancel(object sender, EventArgs e)
        {
            new TutorialDlg().Show();
            Close();
        }
    }
}
