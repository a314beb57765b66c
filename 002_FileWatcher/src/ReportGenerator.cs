/*
 * Collects unique event strings in a locked list and writes them to the cache folder once a
 * minute. Each entry is "1" or "2" followed by the path. On each tick, the previous tick's temp
 * file watch.$$$ is renamed to watch_N.lst, with N counting from 0. The current list is then
 * written to a fresh watch.$$$ and cleared. Setup must run before Regist or StartTimer, because it
 * creates the lock, the list and the timer.
 */
using System.IO;
using System.Collections.Generic;
using System.Timers;

namespace FileWatcher
{
    class ReportGenerator
    {
        private static List<string> event_list;
        private static Timer reportTimer;
        private static object listLockObject;
        private static string cachePath;

        public static int fwt_changed = 1;
        public static int fwt_deleted = 2;

        /// <summary>
        /// Starts at -1 so the first tick has no earlier temp file to rename; later ticks produce
        /// watch_0.lst, watch_1.lst and so on.
        /// </summary>
        private static int nextFileId = -1;

        public static void Setup(string datFolder)
        {
            char sep = Path.DirectorySeparatorChar;
            cachePath = datFolder + sep + "cache" + sep + "files" + sep;
            Directory.CreateDirectory(cachePath);
            // Removing leftover lists lets numbering restart at 0, because File.Move throws when
            // the target name already exists.
            CleanFolder();

            listLockObject = new object();
            event_list = new List<string>();
            reportTimer = new Timer();
            reportTimer.Interval = 60000;
            reportTimer.Elapsed += new ElapsedEventHandler(reportTimeElapsed);
        }

        public static void StartTimer()
        {
            reportTimer.Start();
        }

        public static void Regist(int type, string path)
        {
            string packedStr;
            lock (listLockObject)
            {
                // Example: a deletion of "C:\x\a.txt" becomes "2C:\x\a.txt". Any type other than
                // fwt_changed is packed as "2".
                packedStr = ((type == fwt_changed) ? "1" : "2") + path;
                // A linear search drops exact duplicates within one interval. A change and a
                // deletion of the same path are both kept, since their prefixes differ.
                if (event_list.IndexOf(packedStr) < 0)
                {
                    event_list.Add(packedStr);
                }
            }
        }

        private static void CleanFolder()
        {
            try
            {
                string tmpReportFilename = cachePath + "watch.$$$";
                string findPattern = "watch_*.lst";

                // File.Delete does not throw for an absent file, so a first run goes on to the
                // pattern cleanup.
                File.Delete(tmpReportFilename);

                DirectoryInfo dir = new DirectoryInfo(cachePath);
                FileInfo[] fileList = dir.GetFiles(findPattern, SearchOption.TopDirectoryOnly);
                foreach (FileInfo file in fileList)
                {
                    File.Delete(file.FullName);
                }
            }
            catch {}
        }

        private static void reportTimeElapsed(object sender, ElapsedEventArgs e)
        {
            lock (listLockObject)
            {
                string tmpReportFilename = cachePath + "watch.$$$";
                // The post-increment hands out the old value: the first tick gets -1 and skips the
                // rename, and the second tick gets 0.
                int fileId = nextFileId++;
                if (fileId >= 0)
                {
                    string reportFilename = cachePath + "watch_" + fileId.ToString() + ".lst";
                    File.Move(tmpReportFilename, reportFilename);
                }

                using Stream reportStream = new FileStream(tmpReportFilename, FileMode.Create, FileAccess.Write);
                using StreamWriter reportFile = new StreamWriter(reportStream, System.Text.Encoding.UTF8);

                if (reportFile == null)
                {
                    Log.Put("Fail to open file: " + tmpReportFilename);
                    return;
                }

                // The lock is held while writing, so Regist calls from watcher threads wait until
                // the file is written and the list is cleared.
                foreach (string packedStr in event_list)
                {
                    reportFile.WriteLine("{0}", packedStr);
                }
                reportFile.Close();
                reportFile.Dispose();
                event_list.Clear();
            }
        }
    }
}
