/*
 * Which set of buttons a message box shows.
 */
namespace BelsaLor.Controls.Message.Model {

    public enum MsgBoxButton {
        Ok,
        OkCancel,
        Close,
        ReAuthCancel,
    }
}
