namespace BelsaLor.Model {
    public enum DirectoryDataType {
        /// <summary>
        /// Volume is the top level, above directories and files.
        /// </summary>
        Volume,
        Directory,
        File
    }
}
