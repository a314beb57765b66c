/*
 * String constants holding two table names and the column names used with them, so every query
 * shares one spelling.
 */
namespace BelsaLor.Constants {
    public static class DbResource {
        public const string DbTableSearchKeyword = "SearchKeyword";
        public const string DbTableDownload = "Download";

        #region Field
        /// <summary>
        /// Column name constants; the string values, not the constant names, are what the database
        /// sees.
        /// </summary>
        public const string DbFieldRowId = "RowId";
        public const string DbFieldOriginalSrc = "OriginalSrc";
        public const string DbFieldOriginalFileName = "OriginalFileName";
        /// <summary>
        /// The value is Savepath with a lowercase p, unlike the constant's name; editing it changes
        /// the column name used.
        /// </summary>
        public const string DbFieldSavePath = "Savepath";
        public const string DbFieldSaveFileName = "SaveFileName";
        public const string DbFieldExtension = "Extension";
        public const string DbFieldDeviceKey = "DeviceKey";
        public const string DbFieldStatus = "Status";
        public const string DbFieldFileSize = "FileSize";
        public const string DbFieldDownloadTime = "DownloadTime";
        public const string DbFieldType = "Type";
        #endregion

        #region Field : Search
        public const string DbFieldKeyword = "Keyword";
        #endregion
    }
}
