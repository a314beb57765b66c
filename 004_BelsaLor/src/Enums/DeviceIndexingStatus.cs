namespace BelsaLor.Enums {
    /// <summary>
    /// 인덱싱 상태 값
    /// </summary>
    public enum DeviceIndexingStatus {
        NotIndexing, 
        Indexing,
        /// <summary>
        /// OAuthExpire marks a device whose authorization expired and needs a new login.
        /// </summary>
        OAuthExpire,
    }
}
