/*
 * Checks that a FolderWatcher feeding ReportGenerator lists file changes in the data folder's
 * cache/files/watch_0.lst. A created or new path is written after "1", and a deleted or old path
 * after "2". Files ending in .pst and files inside a .git folder are left out. ReportGenerator's
 * timer handler is run by reflection, so the list is written without waiting for a timer.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FileWatcher;
using Xunit;

namespace Tests.FileWatcher
{
    public class FileWatcherTests
    {
        /// <summary>
        /// reportTimeElapsed is private and static with a timer-style (sender, args) signature, so
        /// it is invoked with two nulls.
        /// </summary>
        private static void Tick() =>
            typeof(ReportGenerator).GetMethod("reportTimeElapsed", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { null, null });

        [Fact]
        public void WatcherListsChangesAndDeletesButSkipsPstAndDotFolders()
        {
            var dat = TempDir.Create();
            var watched = TempDir.Create();
            Directory.CreateDirectory(Path.Combine(watched, "sub"));
            Directory.CreateDirectory(Path.Combine(watched, ".git"));
            FolderWatcher.Setup();
            ReportGenerator.Setup(dat);
            // The watched path is passed with a trailing separator and the "*.*" filter.
            new FolderWatcher().StartWatch(watched + Path.DirectorySeparatorChar, "*.*");

            var inSub = Path.Combine(watched, "sub", "a.txt");
            File.WriteAllText(inSub, "a");
            File.WriteAllText(Path.Combine(watched, "b.txt"), "b");
            File.Move(Path.Combine(watched, "b.txt"), Path.Combine(watched, "c.txt"));
            File.WriteAllText(Path.Combine(watched, "mail.pst"), "p");
            File.WriteAllText(Path.Combine(watched, ".git", "HEAD"), "h");
            // The pauses separate the writes, the delete of a.txt and the report runs in time.
            Thread.Sleep(1500);
            File.Delete(inSub);
            Thread.Sleep(1500);
            // Two ticks are run before the list is read; the test relies on them to write
            // watch_0.lst.
            Tick();
            Tick();

            var lines = File.ReadAllLines(Path.Combine(dat, "cache", "files", "watch_0.lst"));
            Assert.Contains("1" + inSub, lines);
            Assert.Contains("2" + inSub, lines);
            Assert.Contains("1" + Path.Combine(watched, "c.txt"), lines);
            // The rename of b.txt to c.txt must show up as "1" plus the new path and "2" plus the
            // old one.
            Assert.Contains("2" + Path.Combine(watched, "b.txt"), lines);
            Assert.DoesNotContain(lines, l => l.Contains(".pst") || l.Contains(".git"));
            // watch.$$$ must also exist next to the list.
            Assert.True(File.Exists(Path.Combine(dat, "cache", "files", "watch.$$$")));
        }
    }
}
