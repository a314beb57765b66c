/*
 * Holds the process names that AllBelsaLorProcessKill passes, one at a time, to
 * Process.GetProcessesByName, which matches them against running process names rather than file
 * paths.
 */
namespace SystemInfo
{
    public class ProcessConstants
    {
        public const string ProcessNameBelsaLor = "BelsaLor";
        public const string ProcessNameUpdate = "Update";
        public const string ProcessNameFileWatcher = "FileWatcher";
        public const string ProcessNameOutlook = "OutlookConn";
        public const string ProcessNameKis = "KIS";
        public const string ProcessNameBelsaLorEngine = "belsalorenginee";
        public const string ProcessNameTxfd = "belsalor_txfd.bin";
    }
}
