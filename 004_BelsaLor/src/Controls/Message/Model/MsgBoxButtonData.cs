using System.Windows;


namespace BelsaLor.Controls.Message.Model
{
    /// <summary>
    /// The data for the Buttons in the MsgBox
    /// </summary>
    public class MsgBoxButtonData
    {
        /// <summary>
        /// The text for the Button
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// The click result for the MsgBox when clicking on this button
        /// </summary>
        public MessageBoxResult ClickResult { get; set; }
        /// <summary>
        /// The Color for the MsgBox
        /// </summary>
        public MsgBoxButtonColor Color { get; set; }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="color"></param>
        /// <param name="clickresult"></param>
        public MsgBoxButtonData(string text, MsgBoxButtonColor color, MessageBoxResult clickresult)
        {
            // The parameters come in the order text, color, result, which differs from the order
            // of the properties; swapping color and result at a call site will not compile, but
            // two buttons with the same text will.
            Text = text;
            Color = color;
            ClickResult = clickresult;
        }
    }
}
