/*
 * Keeps an optional static log. Nothing is written until Init opens a file, and each Put does
 * nothing while no file is open.
 */
using System.IO;
using System.Text;

namespace fenlania
{
    class Log
    {
        static Stream logStream;
        static StreamWriter logFile;

        public static void Init
    (string filename)
        {
            // An empty name leaves logging off. FileMode.Create truncates an existing file on each
            // run.
            if (filename == "")
                return;
            
            logStream = new FileStream(filename, FileMode.Create, FileAccess.Write);
            logFile = new StreamWriter(logStream, Encoding.UTF8);
        }

        public static void Put(string msg)
        {
            if (logFile == null) 
                return;
            
            logFile.WriteLine(msg);
            
            // Flushing every line keeps the log complete even when the process ends through
            // Environment.Exit.
            logFile.Flush();            
        }
        
        public static void Put(string format, string arg1)
        {
            if (logFile == null) 
                return;
            
            // Uses composite formatting, so the format refers to arg1 as {0}.
            logFile.WriteLine(format, arg1);
            
            logFile.Flush();
        }

        public static void Put(string format, string arg1, string arg2, string arg3, string arg4, string arg5)
        {
            if (logFile == null) 
                return;
            
            logFile.WriteLine(format, arg1, arg2, arg3, arg4, arg5);
            
            logFile.Flush();
        }
    }
}
