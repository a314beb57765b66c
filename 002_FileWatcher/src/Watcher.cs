/*
 * Watches folders with the same filters as FolderWatcher, but hands events that pass to
 * caller-supplied delegates rather than to the report list. It also defers files that cannot yet
 * be opened for reading. Setup fills the skip folders and mask, stores the callbacks and starts a
 * one-second timer, so it must come before StartWatch. When an existing path passes every other
 * filter but cannot be opened, it is queued. The timer retries it for up to 30 ticks and invokes
 * the change or rename callback once it opens. cbLockObject serializes callbacks, and
 * timerLockObject guards the waiting list.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Timers;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FileWatcher
{
    class Watcher
    {
	    public string Directory { get; set; }
        public string Filter { get; set; }

        /// <summary>
        /// Same layout as in FolderWatcher: three system folders, then two registry folders; null
        /// or empty slots are ignored.
        /// </summary>
        private static string[] skipFolders = new string[5];

        public static FileAttributes FileFlagMask { get; set; }
        /// <summary>
        /// Invoked through DynamicInvoke with (sender, args), so the stored delegate must accept
        /// exactly those two arguments.
        /// </summary>
        private static Delegate _changeMethod;
        private static Delegate _renameMethod;
        /// <summary>
        /// Held around every callback, so at most one callback runs at a time across watcher
        /// threads and the retry timer.
        /// </summary>
        private static object cbLockObject = new object();
        /// <summary>
        /// Guards lockedFileList against concurrent access from event handlers and the timer.
        /// </summary>
        private static object timerLockObject = new object();
        /// <summary>
        /// One deferred event. restCount is the number of ticks left; sender and args are kept so
        /// the original event can be replayed; bChanged picks the change or rename callback.
        /// </summary>
        public struct FileLockInfo
        {
            public int restCount;
            public string filepath;
            public object sender;
            public EventArgs args;
            public bool bChanged;
        };
        private static List<FileLockInfo> lockedFileList = new List<FileLockInfo>();
        private static System.Timers.Timer lockCheckTimer = null;

        public static Delegate ChangeMethod
        {
            set
            {
                _changeMethod = value;
            }
            get
            {
                return _changeMethod;
            }
        }

        public static Delegate RenameMethod
        {
            set
            {
                _renameMethod = value;
            }
            get
            {
                return _renameMethod;
            }
        }

        public static void Setup(Delegate changeMethod, Delegate renameMethod)
        {
            skipFolders[0] = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            skipFolders[1] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            skipFolders[2] = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

            string sRegPath = @"HKEY_CURRENT_USER\SOFTWARE\BelsaLor";
            skipFolders[3] = (string)Registry.GetValue(sRegPath, "KisBinFolder", "");
            skipFolders[4] = (string)Registry.GetValue(sRegPath, "KisDatFolder", "");


            Log.Put("skipFolders[3] = " + skipFolders[3]);
            Log.Put("skipFolders[4] = " + skipFolders[4]);
            Log.Put("");

            _changeMethod = changeMethod;
            _renameMethod = renameMethod;

            FileFlagMask = FileAttributes.Hidden | FileAttributes.System |
                FileAttributes.Device | FileAttributes.Temporary |
                FileAttributes.SparseFile | FileAttributes.ReparsePoint |
                FileAttributes.Offline | FileAttributes.NotContentIndexed |
                FileAttributes.IntegrityStream | FileAttributes.NoScrubData;

            // The timer runs from Setup onward; while the list is empty, its ticks do nothing.
            lockCheckTimer = new System.Timers.Timer();
            lockCheckTimer.Interval = 1000;
            lockCheckTimer.Elapsed += new ElapsedEventHandler(lockCheckTimerElapsed);
            lockCheckTimer.Start();
        }

        /// <summary>
        /// Each instance owns its own FileSystemWatcher, created with the object.
        /// </summary>
        private FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();

        public Watcher(string directory, string filter)
        {
            Directory = directory;
            Filter = filter;
        }
	
	    public void StartWatch()
        {
            fileSystemWatcher.Filter = Filter;
            fileSystemWatcher.Path = Directory;
            fileSystemWatcher.EnableRaisingEvents = true;
            fileSystemWatcher.IncludeSubdirectories = true;          

            fileSystemWatcher.Changed += new System.IO.FileSystemEventHandler(fileSystemWatcher_Changed);
            fileSystemWatcher.Created += new System.IO.FileSystemEventHandler(fileSystemWatcher_Changed);
            fileSystemWatcher.Deleted += new System.IO.FileSystemEventHandler(fileSystemWatcher_Deleted);
            fileSystemWatcher.Renamed += new System.IO.RenamedEventHandler(fileSystemWatcher_Renamed);
        }
	
	    static bool isPathInSkipDirectories(string filePath)
	    {
		    for(int i=0; i<skipFolders.Length; i++)
		    {            
			    if(!string.IsNullOrEmpty(skipFolders[i]))
			    {
				    // Prefix match that ignores case, so "c:\windows\x" is caught by "C:\Windows".
				    if(filePath.IndexOf(skipFolders[i], StringComparison.OrdinalIgnoreCase)==0)
					    return true;
			    }
		    }

		    return false;
	    }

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
        /// Each tick tries every queued file. A file that opens is delivered, and its restCount is
        /// set to 0 so it is removed. A file still locked loses one count. Example: an entry queued
        /// with 30 that stays locked for 30 ticks reaches 0 on the 30th tick and is dropped without
        /// any callback.
        /// </summary>
        private static void lockCheckTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (timerLockObject)
            {
                for (int i = 0; i < lockedFileList.Count; i++)
                {
                    // FileLockInfo is a struct, so info is a copy and the changed count must be
                    // written back.
                    FileLockInfo info = lockedFileList[i];
                    if (!IsFileLocked(info.filepath))
                    {
                        info.restCount = 0;
                        if (info.bChanged)
                        {
                            lock (cbLockObject)
                            {
                                _changeMethod.DynamicInvoke(info.sender, info.args);
                            }
                        }
                        else
                        {
                            lock (cbLockObject)
                            {
                                _renameMethod.DynamicInvoke(info.sender, info.args);
                            }
                        }
                    }                    
                    else
                        info.restCount--;

                    if (info.restCount == 0)
                        lockedFileList.RemoveAt(i--);
                    else
                        lockedFileList[i] = info;
                }
            }

        }

        /// <summary>
        /// Exact, case-sensitive comparison; its caller already holds timerLockObject.
        /// </summary>
        static bool IsPathInFileList(string filePath)
        {
            for (int i = 0; i < lockedFileList.Count; i++)
            {
                if (lockedFileList[i].filepath == filePath)
                    return true;
            }

            return false;
        }
        static void RegistOnWaitingFileList(string filePath, object sender, EventArgs args, bool bChanged)
        {
            lock (timerLockObject)
            {
                // A path that is already waiting keeps its first event and counter; later events
                // for it are discarded.
                if (IsPathInFileList(filePath))
                    return;

                FileLockInfo info = new FileLockInfo();
                // At the 1000 ms interval, 30 ticks gives about 30 seconds of retries.
                info.restCount = 30;
                info.filepath = filePath;
                info.sender = sender;
                info.args = args;
                info.bChanged = bChanged;
                lockedFileList.Add(info);
            }
        }

        /// <summary>
        /// Any failure to open the file for reading counts as locked, including a missing file or
        /// denied access; the reason is logged.
        /// </summary>
        static bool IsFileLocked(string filePath)
        {
            Log.Put("Call: IsFileLocked(" + filePath + ")");
            try
            {
                System.IO.FileStream _FileStream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read);
                _FileStream.Close();
                _FileStream.Dispose();
            }
            catch (Exception e)
            {
                Log.Put("Exception: IsFileLocked(" + filePath + ") => " + e.Message);
                return true;
            }

            return false;
        }
        /// <summary>
        /// A true result means the event is queued for retry, so the caller must not deliver it
        /// now.
        /// </summary>
        static bool IsInUsingFile(string filePath, object sender, EventArgs args, bool bChanged)
        {
            if (IsFileLocked(filePath))
            {
                RegistOnWaitingFileList(filePath, sender, args, bChanged);
                return true;
            }

            return false;
        }
	    /// <summary>
	    /// Works like FolderWatcher's version, but without the dot-name rule, and it splits on '\'
	    /// only. Recursion stops once the last backslash is at index 2 or less, as in "C:\x".
	    /// </summary>
	    static bool HasPropertyToSkip(string filePath, bool bLeaf, bool bExisting)
	    {
            try
            {
                if (bExisting)
                {
                    FileAttributes attr = File.GetAttributes(filePath);
                    if (bLeaf && (attr & FileAttributes.Directory) != 0)
                        return true;

                    if ((attr & FileFlagMask) != 0)
                        return true;
                }

                int nPos = filePath.LastIndexOf('\\');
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
        /// The stages run in order, and each runs only if the previous ones did not skip. The lock
        /// check comes last and applies only to existing paths, so deletions are never queued. A
        /// queued event returns false here and is delivered later by the timer.
        /// </summary>
        static bool isPathToWatch(string filePath, bool bLeaf, bool bExisting, object sender, EventArgs args, bool bChanged)
        {
            bool toSkip = isSpecialExt(filePath);
            Log.Put("toSkip(" + filePath + ",BP1) = " + toSkip.ToString());
            // not to attend special ext file like PST
            if (!toSkip) toSkip = isPathInSkipDirectories(filePath);
            Log.Put("toSkip(" + filePath + ",BP2) = " + toSkip.ToString());
            if (!toSkip) toSkip = HasPropertyToSkip(filePath, bLeaf, bExisting);
            Log.Put("toSkip(" + filePath + ",BP3) = " + toSkip.ToString());
            if (!toSkip)
            {
                // in case that file is copying
                if (bExisting)
                    toSkip = IsInUsingFile(filePath, sender, args, bChanged);
            }

            Log.Put("toSkip(" + filePath + ",BP4) = " + toSkip.ToString());
            Log.Put("isPathToWatch(" + filePath + "," + bLeaf.ToString() + "," + bExisting.ToString() + ") = " + (!toSkip).ToString());

            return !toSkip;
        }

        private static void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (!isPathToWatch(e.FullPath, true, true, sender, e, true))
                return;
            // With no change callback set, a passing event is simply dropped.
            if (_changeMethod != null)
            {
                lock (cbLockObject)
                {
                    _changeMethod.DynamicInvoke(sender, e);
                }
            }
        }

        private static void fileSystemWatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // upper, lower 변경하면 changed event 발생됨
            if (e.FullPath.ToUpper() == e.OldFullPath.ToUpper())
                return;

            // Passing false routes a deferred rename to the rename callback when the timer retries
            // it.
            if (!isPathToWatch(e.FullPath, true, true, sender, e, false))
                return;

            if (_renameMethod != null)
            {
                lock (cbLockObject)
                {
                    _renameMethod.DynamicInvoke(sender, e);
                }
            }
        }

        private static void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Deletions go to the change callback. bExisting false skips reading the leaf's
            // attributes and skips the lock check.
            if (!isPathToWatch(e.FullPath, true, false, sender, e, true))
            {
                return;
            }
            if (_changeMethod != null)
            {
                lock (cbLockObject)
                {
                    _changeMethod.DynamicInvoke(sender, e);
                }
            }
        }
    }
}
