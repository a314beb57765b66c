/*
 * Writes messages as UTF-8 lines to a file that Init creates or truncates. Put does nothing until
 * Init has opened a file, or ever, if Init got an empty name.
 */
using System.IO;

namespace FileWatcher
{
    class Log
    {
        private static Stream logStream = null;
        private static StreamWriter logFile = null;

        public static void Init(string filename)
        {
            if (filename == "")
                return;

            logStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            logFile = new StreamWriter(logStream, System.Text.Encoding.UTF8);
        }

        public static void Put(string msg)
        {
            if (logFile == null)
                return;

            logFile.WriteLine(msg);
            logFile.Flush();
        }
    }
}
