/*
 * Main expects one argument, a '?'-separated list of folders. It sets up FolderWatcher and the
 * report generator on the data folder, starts a watcher per folder and starts the one-minute
 * report timer. It then blocks on Console.ReadLine so events keep arriving until a line is
 * entered. MainOld drives the Watcher class instead, with ';'-separated folders and callbacks that
 * print upper-cased paths.
 */
using System;
using System.IO;
using System.Timers;

namespace FileWatcher
{
    class Program
    {
        /* invoke parameter definitions */
        private delegate void invokeMethodChangeDelegate(object sender, FileSystemEventArgs e);
        private delegate void invokeMethodRenameDelegate(object sender, RenamedEventArgs e);

        static void Main(string[] args)
        {
            // With no command-line argument, indexing args[0] throws and the program ends.
            string str = args[0];
            string[] foldersToWatch = str.Split('?');

            // The order matters: FolderWatcher.Setup reads the registry first, so GetDatFolder has
            // a value before ReportGenerator.Setup builds its cache path.
            FolderWatcher.Setup();
            ReportGenerator.Setup(FolderWatcher.GetDatFolder());

            foreach (string folder in foldersToWatch)
            {
                Log.Put("Watching folder" + folder);
                FolderWatcher watcher = new FolderWatcher();
                try
                {
                    // A folder that cannot be watched, for example a nonexistent path that makes
                    // the Path setter throw, is dropped and the loop moves on.
                    watcher.StartWatch(folder + Path.DirectorySeparatorChar, "*.*");
                }
                catch (Exception)
                {
                    watcher = null;
                    continue;
                }
            }

            Log.Put("before startTimer");
            ReportGenerator.StartTimer();
            Log.Put("after startTimer");

            Console.ReadLine();
            Log.Put("Huuk... exit...");
        }

        static void MainOld(string[] args)
        {
            invokeMethodChangeDelegate invokeChangeMethodObject = new invokeMethodChangeDelegate(InvokeChangeMethod);
            invokeMethodRenameDelegate invokeRenameMethodObject = new invokeMethodRenameDelegate(InvokeRenameMethod);

            string str = args[0];
            string[] foldersToWatch = str.Split(';');

            // Setup must come before StartWatch, since it stores the callbacks and the filter data
            // the handlers use.
            Watcher.Setup(invokeChangeMethodObject, invokeRenameMethodObject);

            foreach (string folder in foldersToWatch)
            {
                Log.Put("Watching folder" + folder);
                Watcher watcher = new Watcher(folder + "\\", "*.*");

                watcher.StartWatch();
            }

            Console.ReadLine();
	    }

        static void InvokeChangeMethod(object sender, FileSystemEventArgs e)
        {
            // Prints the path in upper case, one line per change, creation or deletion.
            Console.WriteLine("{0}", e.FullPath.ToUpper());
        }

        static void InvokeRenameMethod(object sender, RenamedEventArgs e)
        {
            // A rename prints two lines, the old path first and then the new one.
            Console.WriteLine("{0}\n{1}", e.OldFullPath.ToUpper(), e.FullPath.ToUpper());
        }        
    }
}
