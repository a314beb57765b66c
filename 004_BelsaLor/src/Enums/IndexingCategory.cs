namespace BelsaLor.Enums {
    /// <summary>
    ///  색인 옵션 항목
    /// </summary>
    public enum IndexingCategory {
        /// <summary>
        /// The names are upper case, so they keep that casing whenever they are turned into
        /// strings.
        /// </summary>
        DOCUMENT,
        IMAGE,
        MUSIC,
        VIDEO,
        CODE,
        ZIP,
    }
}
