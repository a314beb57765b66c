/*
 * Code-behind for a sign-up form that checks the email, password and password-confirmation fields,
 * requires both agreement checkboxes, then raises Regist carrying the email and password. Each
 * field is checked when it loses focus and again on the register click. That click combines the
 * three checks with the non-short-circuiting | operator, so every field shows its own error at
 * once rather than stopping at the first failure. Field checks go through the CheckUtil singleton:
 * each call receives the input box, the check flags and a map from a failed check to its message.
 * For installed locales other than Korean, both checkboxes are pre-checked at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using log4net;
using BelsaLor.Analytics;
using BelsaLor.Controls.Login.Model;
using BelsaLor.Controls.Message;
using BelsaLor.Localization;
using BelsaLor.Utils;

namespace BelsaLor.Controls.Login
{
    /// <summary>
    /// RegistControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RegistControl
    {
        /// <summary>
        /// Logger유틸
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region ▶Init Language★
        /// <summary>
        /// 언어셋팅
        /// </summary>
        private void InitLocalize()
        {
            try
            {
                var language = LocaleUtil.GetInstalledLocale();
                // ToLower makes the "ko" match case-insensitive. A Korean install returns here and
                // keeps the checkboxes as the XAML defines them.
                if (language.ToLower().Equals("ko"))
                    return;
                
                //Checkbox체크
                CheckBoxTerm.IsChecked = true;
                // With both boxes pre-checked, DoCheckValidationCheckBox passes without the user
                // ticking anything.
                CheckBoxPrivacy.IsChecked = true;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the constructor still completes and
                // the checkboxes stay as they were.
                LogUtil.Error(Logger, ex.Message, ex);
            }
        }
        #endregion

        #region ▶사용자 이벤트
        /// <summary>
        /// Regist is raised only from the register click, and only after every field check and both
        /// checkbox checks pass.
        /// </summary>
        public delegate void RegistDelegate(object sender, RegistArgs e);
        public event RegistDelegate Regist;

        /// <summary>
        /// Cancel is raised from the cancel button. It carries no data, only the sending control.
        /// </summary>
        public delegate void CancelDelegate(object sender, EventArgs e);
        public event CancelDelegate Cancel;
        #endregion

        public RegistControl()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because the checkboxes it sets only exist
            // once the XAML is loaded.
            InitLocalize();
        }

        private void RegistControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The signup screen is tracked each time Loaded fires, which can happen more than once
            // if the control is re-added to the tree.
            GoogleAnalytics.Instance.TrackScreenAsync("kl_scr_signup");
        }

        /// <summary>
        /// 이메일 올바름 검사.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputEmail_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationEmail();
        }

        /// <summary>
        /// 비밀번호 올바름 검사.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputPassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationPassword();
        }

        /// <summary>
        /// 비밀번호확인 올바름 검사.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputRePassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            DoCheckValidationRePassword();
        }

        /// <summary>
        /// 회원가입 버튼 이벤트.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegistButton_Click(object sender, RoutedEventArgs e)
        {
            //유효성 체크
            if (!DoCheckValidationEmail() | !DoCheckValidationPassword() | !DoCheckValidationRePassword())
                return;

            //약관체크
            if(!DoCheckValidationCheckBox())
                return;

            //보내기
            Regist(this, new RegistArgs(InputEmail.Text, InputPassword.Password));
        }

        /// <summary>
        /// 취소버튼 클릭시.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click does nothing instead of invoking a null delegate.
            if (Cancel == null)
                return;

            Cancel(this, new EventArgs());
        }

        /// <summary>
        /// 서비스약관 클릭시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TermOfService_OnClick(object sender, MouseButtonEventArgs e)
        {
            // The argument is a key passed to WebUtil, not a full address.
            WebUtil.OpenUrl("service");
        }

        /// <summary>
        /// 개인정보취급방침 클릭시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TermOfPrivacy_OnClick(object sender, MouseButtonEventArgs e)
        {
            WebUtil.OpenUrl("privacy");
        }


        #region ▶유효성 체크
        /// <summary>
        /// The terms box is checked before the privacy box, and only the first failure's message is
        /// shown. An IsChecked of null (indeterminate) counts as unchecked.
        /// </summary>
        private bool DoCheckValidationCheckBox()
        {
            //약관체크
            if(CheckBoxTerm.IsChecked == null 
                || CheckBoxTerm.IsChecked == false)
            {
                MsgBox.Show(Localize.s06_toast_agree_terms);
                return false;
            }

            //개인정보체크
            if(CheckBoxPrivacy.IsChecked == null
                || CheckBoxPrivacy.IsChecked == false)
            {
                MsgBox.Show(Localize.s06_toast_agree_privacy);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 이메일 검사
        /// </summary>
        /// <returns></returns>
        private bool DoCheckValidationEmail()
        {
            // Only the Empty failure has a message in the map. An email-format failure therefore
            // gets whatever CheckUtil does with an unmapped check.
            return CheckUtil.Instance.DoCheckInputBox(InputEmail, CheckUtil.CheckList.EmailFormat, new Dictionary<CheckUtil.CheckList, string>
            {
                {CheckUtil.CheckList.Empty, Localize.s99_error_typein_email}
            });
        }
        /// <summary>
        /// 비밀번호 검사
        /// </summary>
        /// <returns></returns>
        private bool DoCheckValidationPassword()
        {
            // The flags are combined with |, so both length and invalid-character checks run. Only
            // Empty and PasswordLength have messages in the map.
            return CheckUtil.Instance.DoCheckPasswordBox(InputPassword, CheckUtil.CheckList.PasswordLength | CheckUtil.CheckList.PasswordInvalidChar, new Dictionary<CheckUtil.CheckList, string>
            {
                {CheckUtil.CheckList.Empty, Localize.s99_error_typein_password},
                {CheckUtil.CheckList.PasswordLength, Localize.s06_error_password}
            });
        }

        /// <summary>
        /// 비밀번호 확인검사
        /// </summary>
        /// <returns></returns>
        private bool DoCheckValidationRePassword()
        {
            // Only emptiness is checked here. The match against the password is done below, once
            // the field is known to be filled.
            var b = CheckUtil.Instance.DoCheckPasswordBox(InputRePassword, CheckUtil.CheckList.Empty, new Dictionary<CheckUtil.CheckList, string>
            {
                {CheckUtil.CheckList.Empty, Localize.s06_error_confirm_password}
            });

            //입력안했으면 빠져나감.
            if(b == false)
                return false;

            //비밀번호와 동일한지 확인.
            if (InputPassword.Password != InputRePassword.Password)
            {
                //동일하지 않음
                CheckUtil.Instance.SetAttachedProperty(InputRePassword, false, Localize.s06_error_no_match_password);
                // For example, "abc123" against "abc124" marks the confirmation box invalid with
                // the no-match message.
                return false;
            }

            //성공
            CheckUtil.Instance.SetAttachedProperty(InputRePassword, true, string.Empty);
            // Setting valid with an empty message clears any earlier mismatch error on the box.
            return true;
        }
        #endregion
    }
}
