/*
 * Platform bits 1, 2 and 4; All sets every non-sign bit.
 */
namespace BelsaLor.Enums {
    public enum AnnouncePlatform {
        All = int.MaxValue,
        iOS = 1,
        Android = 2,
        WinX86 = 4,
    }
}
