/*
 * Device kinds with explicit numbers grouped by tens (1-3, 11-12, 21-22, 31-32), so stored values
 * stay fixed.
 */
namespace BelsaLor.Enums {
    /// <summary>
    /// 디바이스 종류 값
    /// </summary>
    public enum DeviceKind {
        Windows = 1,
        Mac = 2,
        Linux = 3,

        Android = 11,
        Iphone = 12,

        Dropbox = 21,
        GoogleDrive = 22,

        Imap = 31,
        Evernote = 32,
    }
}
