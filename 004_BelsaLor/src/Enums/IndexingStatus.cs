namespace BelsaLor.Enums {
    /// <summary>
    /// 색인 상태값
    /// </summary>
    public enum IndexingStatus {
        /// <summary>
        /// The numbers in the comments are the implicit values; reordering changes them.
        /// </summary>
        Ready, // 0
        Indexing,   // 색인중 1
        Expired,    // Oauth 만료 2
        Done,    // 색인완료 3 . 
    }
}
