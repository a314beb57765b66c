/*
 * Drives a password-reset form. The email box is validated when it loses focus and again before a
 * reset is sent, and a valid address is passed to WasApi.ResetPassword. On success a message is
 * shown and the control raises BackStack through the cancel handler, so success and cancel leave
 * the screen the same way. Any exception in that sequence shows a failure message instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WpfBaseLibrary.Controls.ViewPager.Model;
using BelsaLor.Analytics;
using BelsaLor.Api.Was;
using BelsaLor.Controls.Message;
using BelsaLor.Localization;
using BelsaLor.Utils;

namespace BelsaLor.Controls.Login
{
    /// <summary>
    ///     FindPasswordControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FindPasswordControl : IStackViewEvent
    {
        #region :: Property ::

        public event BackStackDelegate BackStack;

        #endregion

        /// <summary>
        ///     FindPasswordControl 클래스의 새 인스턴스를 초기화합니다.
        /// </summary>
        public FindPasswordControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     FindPasswordControl_OnLoaded 메소드 입니다.
        /// </summary>
        private void FindPasswordControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Records the screen view with analytics when the control loads.
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_reset_passwword");
        }

        /// <summary>
        ///     입력 박스 포커스 로스트 이벤트입니다.
        /// </summary>
        private void InputEmail_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationEmail();
        }

        /// <summary>
        ///     패스워드 재설정 버튼 이벤트입니다.
        /// </summary>
        private void ResetButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // An invalid address stops here and puts focus back in the box for correction, so
                // no reset request is sent.
                if (!DoCheckValidationEmail())
                {
                    InputEmail.Focus();
                    return;
                }

                WasApi.Instance.ResetPassword(InputEmail.Text);
                MsgBox.Show(Localize.s04_toast_send_temp_password);
                // Reuses the cancel handler to navigate back. That handler ignores its arguments,
                // so passing null is harmless.
                CancelButton_OnClick(CancelButton, null);
            }
            catch
            {
                // Any exception from the request, the message box or the back navigation lands
                // here, and the user sees only the generic failure message.
                MsgBox.Show(Localize.s04_error_send_password_failed);
            }
        }

        /// <summary>
        ///     취소 버튼 이벤트입니다.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, cancel does nothing and the control stays on screen.
            if (BackStack == null)
            {
                return;
            }

            BackStack(this, new EventArgs());
        }

        /// <summary>
        ///     이메일 체크합니다.
        /// </summary>
        private Boolean DoCheckValidationEmail()
        {
            // Delegates to CheckUtil with the email-format check, pairing the Empty case with a
            // localized prompt. The Boolean result decides whether ResetButton_OnClick sends the
            // request.
            return CheckUtil.Instance.DoCheckInputBox(InputEmail,
                CheckUtil.CheckList.EmailFormat,
                new Dictionary<CheckUtil.CheckList, string>
                {
                    {CheckUtil.CheckList.Empty, Localize.s99_error_typein_email}
                });
        }
    }
}
