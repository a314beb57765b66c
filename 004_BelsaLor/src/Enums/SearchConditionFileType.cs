/*
 * Flags for advanced search file types, one bit per type; None is 0 and All sets every non-sign
 * bit, covering all nine.
 */
using System;
namespace BelsaLor.Enums {
    /// <summary>
    /// 고급검색 파일 타입
    /// </summary>
    [Flags]
    public enum SearchConditionFileType {
        None = 0x00000000,
        All = 0x7FFFFFFF,
        Image = 0x00000001,
        Video = 0x00000002,
        Document = 0x00000004,
        Music = 0x00000008,
        Code = 0x00000010,
        Zip = 0x00000020,
        Mail = 0x00000040,
        Note = 0x00000080,
        Etc = 0x00000100,
    }

}
