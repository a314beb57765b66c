/*
 * Filters file-system events under watched folders and passes the ones that survive to
 * ReportGenerator as changed or deleted entries. Setup must run first, because it fills the static
 * skip-folder list and attribute mask that every filter reads; GetDatFolder then hands the fifth
 * entry to ReportGenerator. Each StartWatch builds its own FileSystemWatcher, but all instances
 * feed the same static handlers. Those handlers run isPathToWatch (extension, skip-folder prefix,
 * then dot names and attributes along the path) before registering the event. A rename that passes
 * is reported as a change of the new path plus a deletion of the old one.
 */
using System.IO;
using System;
using Microsoft.Win32;

namespace FileWatcher
{
    class FolderWatcher
    {
        /// <summary>
        /// Five slots: the Windows folder, both Program Files folders, then two folders read from
        /// the registry. Slots that are null or empty are ignored by isPathInSkipDirectories.
        /// </summary>
        private static string[] skipFolders = new string[5];
        /// <summary>
        /// If any of these attribute bits is set on the file or on any ancestor directory checked
        /// by HasPropertyToSkip, the path is rejected.
        /// </summary>
        public static FileAttributes FileFlagMask { get; set; }

        public static void Setup()
        {
            skipFolders[0] = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            skipFolders[1] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            skipFolders[2] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            string sRegPath = @"HKEY_CURRENT_USER\SOFTWARE\BelsaLor";
            // If the value is missing, the default "" comes back; if the key itself is absent,
            // GetValue returns null. In both cases the slot is ignored as a skip folder.
            skipFolders[3] = (string)Registry.GetValue(sRegPath, "KisBinFolder", "");
            skipFolders[4] = (string)Registry.GetValue(sRegPath, "KisDatFolder", "");
                      
            FileFlagMask = FileAttributes.Hidden | FileAttributes.System |
                FileAttributes.Device | FileAttributes.Temporary |
                FileAttributes.SparseFile | FileAttributes.ReparsePoint |
                FileAttributes.Offline | FileAttributes.NotContentIndexed |
                FileAttributes.IntegrityStream | FileAttributes.NoScrubData;            
        }

        public static string GetDatFolder()
        {
            // The same entry is also a skip folder, so when it is set, the report cache that
            // ReportGenerator writes beneath it never produces reported events.
            return skipFolders[4];
        }

        public FolderWatcher() { }

        FileSystemWatcher fileSystemWatcher;
        public void StartWatch(string folder, string mask)
        {
            // Each call creates a new watcher and overwrites this field, so a second call on one
            // instance replaces the reference.
            fileSystemWatcher = new FileSystemWatcher();
            fileSystemWatcher.Filter = mask;
            fileSystemWatcher.Path = folder;
            fileSystemWatcher.EnableRaisingEvents = true;
            fileSystemWatcher.IncludeSubdirectories = true;          

            fileSystemWatcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Changed);
            // Created shares the Changed handler, so a new file is reported as changed.
            fileSystemWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Changed);
            fileSystemWatcher.Deleted += new FileSystemEventHandler(fileSystemWatcher_Deleted);
            fileSystemWatcher.Renamed += new RenamedEventHandler(fileSystemWatcher_Renamed);
        }

        /// <summary>
        /// Returns true when the last path component starts with '.', after trailing separators and
        /// colons are trimmed. Example: "C:\data\.git\" trims to "C:\data\.git"; the last separator
        /// is at index 7 and index 8 is '.', so the result is true. A bare "K:" trims to "K", has
        /// neither separator nor colon, and also returns true.
        /// </summary>
        static bool startWithDot(string filePath)
        {
            while (filePath.Length > 0)
            {
                if (filePath[filePath.Length - 1] == Path.DirectorySeparatorChar || filePath[filePath.Length - 1] == ':')
                    filePath = filePath.Substring(0, filePath.Length - 1);
                else
                    break;
            }

            // A drive-relative form such as "K:name" has no separator, so the colon is used as the
            // split point instead.
            int nPos = filePath.LastIndexOf(Path.DirectorySeparatorChar);
            if (nPos < 0)
            { // K: 으로 시작하는 경우
                nPos = filePath.LastIndexOf(':');
            }

            // With neither a separator nor a colon the name cannot be split, and the caller treats
            // it as a skip.
            if (nPos < 0)
                return true; // 쉽게 판단 안됨 skip

            return filePath[nPos + 1] == '.';
        }
        /// <summary>
        /// Compares the text after the last dot case-insensitively: "a.pst" and "b.PST" both match.
        /// A dot that sits only in a folder name yields something like ".y\file", which does not
        /// match.
        /// </summary>
        static bool isSpecialExt(string filePath)
        {
            int nDotIndex = filePath.LastIndexOf('.');
            if (nDotIndex < 0)
                return false;

            string sExt = filePath.Substring(nDotIndex);
            if (sExt.ToUpper() == ".PST")
                return true;

            return false;
        }
        /// <summary>
        /// Matches each configured folder as a prefix of the path, using the default case-sensitive
        /// string comparison.
        /// </summary>
        static bool isPathInSkipDirectories(string filePath)
        {
            for (int i = 0; i < skipFolders.Length; i++)
            {
                if (!string.IsNullOrEmpty(skipFolders[i]))
                {
                    if (filePath.IndexOf(skipFolders[i]) == 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks from the path toward the root. Each level is checked for the dot rule and, if it
        /// exists, for its attributes; then the parent is checked with bLeaf false and bExisting
        /// true. Recursion stops when the last separator is at index 2 or less, so for "C:\a\b.txt"
        /// the checks cover "b.txt" and then "C:\a", but never the drive root.
        /// </summary>
        static bool HasPropertyToSkip(string filePath, bool bLeaf, bool bExisting)
        {
            try
            {
                if (startWithDot(filePath))
                    return true;

                // Deletions pass false here because the leaf no longer exists to read; its
                // ancestors are still read on the recursive calls.
                if (bExisting)
                {
                    FileAttributes attr = File.GetAttributes(filePath);
                    // A directory is rejected only as the leaf, so only file events are reported.
                    if (bLeaf && (attr & FileAttributes.Directory) != 0)
                        return true;

                    if ((attr & FileFlagMask) != 0)
                        return true;
                }

                int nPos = filePath.LastIndexOf(Path.DirectorySeparatorChar);
                if (nPos > 2)
                {
                    return HasPropertyToSkip(filePath.Substring(0, nPos), false, true);
                }
                return false;
            }
            catch (Exception excep)
            {
                Log.Put("Exception: File.GetAttributes(" + filePath + ") => " + excep.Message);
                return true;
            }
        }

        /// <summary>
        /// The sender, args and bChanged parameters are not read here.
        /// </summary>
        static bool isPathToWatch(string filePath, bool bLeaf, bool bExisting, object sender, EventArgs args, bool bChanged)
        {
            // not to attend special ext file like PST
            if (isSpecialExt(filePath))
                return false;

            // skip all files in windows folder, program files folders, and configured garvilia folders
            if (isPathInSkipDirectories(filePath))
                return false;

            if (HasPropertyToSkip(filePath, bLeaf, bExisting))
                return false;

            return true;
        }

        private static void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // For changes and creations, the leaf must exist and must not be a directory.
            if (!isPathToWatch(e.FullPath, true, true, sender, e, true))
                return;

            ReportGenerator.Regist(ReportGenerator.fwt_changed, e.FullPath);
        }

        private static void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // upper, lower 변경하면 changed event 발생됨
            if (e.FullPath.ToUpper() == e.OldFullPath.ToUpper())
                return;

            // Only the new path goes through the filters.
            if (!isPathToWatch(e.FullPath, true, true, sender, e, false))
                return;

            ReportGenerator.Regist(ReportGenerator.fwt_changed, e.FullPath);
            // The old path is registered as deleted without any filtering of its own.
            ReportGenerator.Regist(ReportGenerator.fwt_deleted, e.OldFullPath);
        }

        private static void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            Log.Put("fileSystemWatcher_Deleted: " + e.FullPath);
            // With bExisting false, the leaf's attributes are not read, but the dot rule and the
            // ancestor checks still apply.
            if (!isPathToWatch(e.FullPath, true, false, sender, e, true))
            {
                return;
            }
            Log.Put("(REPORT): " + e.FullPath);
            ReportGenerator.Regist(ReportGenerator.fwt_deleted, e.FullPath);
        }
    }
}
