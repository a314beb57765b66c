using System.Collections.Generic;
using System.Windows;
using BelsaLor.Controls.Message.Model;
using BelsaLor.Localization;

namespace BelsaLor.Controls.Message
{
    /// <summary>
    /// A simple MsgBox wrappper class
    /// </summary>
    public sealed class MsgBox
    {
        /// <summary>
        /// Shows the MsgBox with the specified description
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string desc)
        {
            // With no title and no message, only the description line shows; the dialog gets the
            // default single OK button because no list is passed.
            return Show(null, null, desc);
        }

        /// <summary>
        /// Shows why a WAS call failed: the server's own error text, else that it can't be reached.
        /// </summary>
        public static MessageBoxResult ShowWasError(System.Exception e)
        {
            var wasError = e as BelsaLor.Exceptions.WasApiException;
            return Show(wasError != null ? wasError.ErrorMessage : Localize.was_error_connectfail);
        }

        /// <summary>
        /// Shows the MsgBox with the specified title and description
        /// </summary>
        /// <param name="title"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string title, string desc)
        {
            return Show(title, null, desc);
        }

        /// <summary>
        /// Shows the MsgBox with the buttons defined
        /// </summary>
        /// <param name="title"></param>
        /// <param name="desc"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string title, string desc, MessageBoxButton buttons)
        {
            // The text goes into the description slot, not the bold message line, so this overload
            // shows a title and one plain line.
            return Show(title, null, desc, GetButtonDataList(buttons));
        }

        /// <summary>
        /// Shows the MsgBox with the buttons defined
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="description"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string title, string message, string description, MessageBoxButton buttons)
        {
            return Show(title, message, description, GetButtonDataList(buttons));
        }

        /// <summary>
        /// Shows the MsgBox with the specified title, message, description and the desired buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="description"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string title, string message, string description, List<MsgBoxButtonData> buttons = null)
        {
            //create the dialog
            var dlg = new MsgBoxDlg(buttons)
            {
                Title = title ?? "",
                Message = message,
                Description = description
            };
            //show the dialog with return state
            return dlg.ShowDialog() is true ? dlg.MessageBoxResult : MessageBoxResult.Cancel;
        }


        /// <summary>
        /// Resolves the given enum into a list of the right data buttons
        /// </summary>
        /// <param name="msgBoxButtons"></param>
        /// <returns></returns>
        public static List<MsgBoxButtonData> GetButtonDataList(MessageBoxButton msgBoxButtons)
        {
            // Any enum value not handled below yields an empty list, so the dialog would show no
            // buttons and can only be closed through the window frame.
            var buttons = new List<MsgBoxButtonData>();
            switch (msgBoxButtons)
            {
                case MessageBoxButton.OK:
                    buttons.Add(new MsgBoxButtonData(Localize.s99_dialog_btn_okay, MsgBoxButtonColor.Gray, MessageBoxResult.OK));
                    break;
                case MessageBoxButton.OKCancel:
                    // The first button of each pair is the orange, highlighted one; the order here
                    // is the left-to-right order in the dialog.
                    buttons.Add(new MsgBoxButtonData(Localize.s99_dialog_btn_okay, MsgBoxButtonColor.Orange, MessageBoxResult.OK));
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.Cancel));
                    break;
                case MessageBoxButton.YesNo:
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_yes, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_no, MsgBoxButtonColor.Gray, MessageBoxResult.No));
                    break;
                case MessageBoxButton.YesNoCancel:
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_yes, MsgBoxButtonColor.Orange, MessageBoxResult.Yes));
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_no, MsgBoxButtonColor.Gray, MessageBoxResult.No));
                    buttons.Add(new MsgBoxButtonData(Localize.s99_btn_cancel, MsgBoxButtonColor.Gray, MessageBoxResult.Cancel));
                    break;
            }
            return buttons;
        }
    }
}
