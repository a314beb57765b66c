/*
 * Validates typed text against a chosen set of checks and records the outcome on the control
 * itself. Check finds the first failing rule, Mark looks up its message, and SetAttachedProperty
 * stores the invalid flag, the message and a tool tip that styles can bind to. Callers pass the
 * checks as flags together with a message for each failed check, and the Empty entry doubles as
 * the fallback message.
 */
namespace BelsaLor.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    using AppFramework.Utils;

    /// <summary>
    /// Checks what a user typed. A field that fails is marked through the attached IsInvalid and
    /// ErrorMessage (also its tool tip), so its style can show the message.
    /// </summary>
    public class CheckUtil
    {
        public const int MinPasswordLength = 6;
        public const int MaxPasswordLength = 20;

        /// <summary>
        /// Empty is zero, so it cannot be requested as a flag; every call tests for empty text
        /// anyway.
        /// </summary>
        [Flags]
        public enum CheckList
        {
            Empty = 0,
            EmailFormat = 1,
            PasswordLength = 2,
            PasswordInvalidChar = 4,
        }

        public static readonly DependencyProperty IsInvalidProperty = DependencyProperty.RegisterAttached(
            "IsInvalid", typeof(bool), typeof(CheckUtil), new PropertyMetadata(false));

        public static readonly DependencyProperty ErrorMessageProperty = DependencyProperty.RegisterAttached(
            "ErrorMessage", typeof(string), typeof(CheckUtil), new PropertyMetadata(string.Empty));

        private static CheckUtil _instance;

        public static CheckUtil Instance => _instance ?? (_instance = new CheckUtil());

        public static bool GetIsInvalid(DependencyObject element) => (bool)element.GetValue(IsInvalidProperty);

        public static string GetErrorMessage(DependencyObject element) => (string)element.GetValue(ErrorMessageProperty);

        public bool DoCheckInputBox(TextBox box, CheckList checks, Dictionary<CheckList, string> messages)
        {
            return Mark(box, Check(box.Text, checks), messages);
        }

        public bool DoCheckPasswordBox(PasswordBox box, CheckList checks, Dictionary<CheckList, string> messages)
        {
            return Mark(box, Check(box.Password, checks), messages);
        }

        public void SetAttachedProperty(Control control, bool isValid, string message)
        {
            // A valid control always loses its tool tip, and so does an invalid one with no
            // message.
            control.SetValue(IsInvalidProperty, !isValid);
            control.SetValue(ErrorMessageProperty, message ?? string.Empty);
            control.ToolTip = isValid || string.IsNullOrEmpty(message) ? null : message;
        }

        /// <summary>
        /// The first check the text fails, emptiness first; null when it passes them all.
        /// </summary>
        public CheckList? Check(string text, CheckList checks)
        {
            if (string.IsNullOrEmpty(text))
                return CheckList.Empty;
            if (checks.HasFlag(CheckList.EmailFormat) && !ValidationUtil.IsValidEmail(text))
                return CheckList.EmailFormat;
            // Example: with PasswordLength requested, "abc12" (5 characters) fails, "abc123" (6)
            // passes, and 21 or more characters fail.
            if (checks.HasFlag(CheckList.PasswordLength) && (text.Length < MinPasswordLength || text.Length > MaxPasswordLength))
                return CheckList.PasswordLength;
            if (checks.HasFlag(CheckList.PasswordInvalidChar) && !ValidationUtil.IsValidPassword(text))
                return CheckList.PasswordInvalidChar;
            return null;
        }

        private bool Mark(Control control, CheckList? failed, Dictionary<CheckList, string> messages)
        {
            string message = null;
            // Example: a failed PasswordLength with no entry of its own takes the Empty message;
            // if that is missing too, message stays null and the control is marked without text.
            if (failed != null && !messages.TryGetValue(failed.Value, out message))
                messages.TryGetValue(CheckList.Empty, out message);
            SetAttachedProperty(control, failed == null, message);
            return failed == null;
        }
    }
}
