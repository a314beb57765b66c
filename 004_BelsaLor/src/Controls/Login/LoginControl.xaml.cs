/*
 * Implements a sign-in form that validates its email and password fields and hands the entered
 * credentials to whoever subscribes to Login. Each field is validated when it loses focus, and
 * both are validated again when the login button is clicked. Only if both pass is a LoginArgs
 * built from the email text and the PasswordBox's Password and raised. The control performs no
 * sign-in itself: the find-password click and cancel are likewise forwarded as FindPasswordClick
 * and BackStack events, and each event is skipped when it has no subscriber.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WpfBaseLibrary.Controls.ViewPager.Model;
using BelsaLor.Analytics;
using BelsaLor.Controls.Login.Model;
using BelsaLor.Localization;
using BelsaLor.Utils;

namespace BelsaLor.Controls.Login
{
    /// <summary>
    ///     LoginControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LoginControl : IStackViewEvent
    {
        #region :: Delegate, Handler Property ::

        /// <summary>
        /// Signature for Login subscribers, which receive the entered email and password in
        /// LoginArgs.
        /// </summary>
        public delegate void LoginDelegate(object sender, LoginArgs e);
        public delegate void FindPasswordClickDelegate(object sender, EventArgs e);

        public event BackStackDelegate BackStack;
        public event FindPasswordClickDelegate FindPasswordClick;
        public event LoginDelegate Login;

        #endregion

        ///<summary>
        ///     LoginControl 클래스의 새 인스턴스를 초기화합니다.
        ///</summary>
        public LoginControl()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     이메일 입력 박스 포커스 로스트 입니다.
        /// </summary>
        private void InputEmail_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationEmail();
        }

        /// <summary>
        ///     패스워드 입력 박스 포커스 로스트 입니다.
        /// </summary>
        private void InputPassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationPassword();
        }

        /// <summary>
        ///     비밀번호 찾기 클릭 이벤트입니다.
        /// </summary>
        private void FindPassword_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Without a subscriber the click is ignored.
            if (FindPasswordClick == null)
            {
                return;
            }

            FindPasswordClick(this, new EventArgs());
        }

        /// <summary>
        ///     로그인 버튼 이벵트입니다.
        /// </summary>
        private void LoginButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The non-short-circuit | runs both checks even when the email fails, so the password
            // box is also checked on every click. With || an invalid email would skip the password
            // check.
            if (!DoCheckValidationEmail() |
                !DoCheckValidationPassword())
            {
                return;
            }

            // Validation has already run by this point, so a click with no subscriber still checks
            // both fields but then does nothing.
            if (Login == null)
            {
                return;
            }

            // The password is read as plain text from the PasswordBox at this point and passed on
            // in the event arguments.
            Login(this, new LoginArgs(InputEmail.Text, InputPassword.Password));
        }

        /// <summary>
        ///     취소 버튼 이벤트입니다.
        /// </summary>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (BackStack == null)
            {
                return;
            }

            // Hands navigation back to the host. The control itself never removes itself from
            // view.
            BackStack(this, new EventArgs());
        }

        /// <summary>
        ///     패스워드 입력 박스 키다운 입니다.
        /// </summary>
        private void InputPassword_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box acts as a login click, but only while the button is
            // enabled. Other keys pass through untouched.
            if (e.Key != Key.Return || !LoginButton.IsEnabled)
            {
                return;
            }

            // Raising the routed Click event runs LoginButton_OnClick, so Enter gets the same
            // validation and Login event as a mouse click.
            LoginButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        ///     LoginControl_OnLoaded 메소드 입니다.
        /// </summary>
        private void LoginControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_signin");
        }

        /// <summary>
        ///     이메일 체크합니다.
        /// </summary>
        private Boolean DoCheckValidationEmail()
        {
            return CheckUtil.Instance.DoCheckInputBox(InputEmail,
                CheckUtil.CheckList.EmailFormat,
                new Dictionary<CheckUtil.CheckList, string>
                {
                    {CheckUtil.CheckList.Empty, Localize.s99_error_typein_email}
                });
        }

        /// <summary>
        ///     패스워드 체크합니다.
        /// </summary>
        private Boolean DoCheckValidationPassword()
        {
            // The password is checked against CheckList.Empty only, not a format rule as the email
            // is, and the Empty case is paired with its own localized prompt.
            return CheckUtil.Instance.DoCheckPasswordBox(InputPassword,
                CheckUtil.CheckList.Empty,
                new Dictionary<CheckUtil.CheckList, string>
                {
                    {CheckUtil.CheckList.Empty, Localize.s99_error_typein_password}
                });
        }
    }
}
