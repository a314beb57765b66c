/*
 * The two colors a message box button can take.
 */
namespace BelsaLor.Controls.Message.Model {

    public enum MsgBoxButtonColor {
        Orange,
        Gray
    }
}
