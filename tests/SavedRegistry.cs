/*
 * Snapshots two registry trees when constructed and rebuilds them on Dispose. Read walks a key
 * recursively into Node values and subkeys. Restore deletes the live tree, then Write recreates
 * the snapshot if the key existed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Tests
{
    /// <summary>
    /// The registry keys the programs keep their state in: HKCU\Software\BelsaLor and the Java keys
    /// in HKLM. Made before a test changes them, it puts both back, values and subkeys, when
    /// disposed.
    /// </summary>
    public sealed class SavedRegistry : IDisposable
    {
        private const string BelsaLorPath = @"Software\BelsaLor";
        private const string JavaPath = @"SOFTWARE\JavaSoft";
        /// <summary>
        /// Null when the key does not exist, in which case Dispose only deletes whatever the test
        /// created.
        /// </summary>
        private readonly Node _belsaLor = Read(Registry.CurrentUser, BelsaLorPath);
        private readonly Node _java = Read(Registry.LocalMachine, JavaPath);

        /// <summary>
        /// Creates the key if missing and returns it open; the callers shown dispose it.
        /// </summary>
        public static RegistryKey BelsaLorKey() => Registry.CurrentUser.CreateSubKey(BelsaLorPath);

        private sealed class Node
        {
            public Dictionary<string, object> Values;
            public Dictionary<string, Node> Keys;
        }

        private static Node Read(RegistryKey hive, string path)
        {
            using (var key = hive.OpenSubKey(path))
            {
                // Each subkey is read by reopening its full path from the hive while the parent
                // key is still open.
                return key == null ? null : new Node
                {
                    Values = key.GetValueNames().ToDictionary(name => name, name => key.GetValue(name)),
                    Keys = key.GetSubKeyNames().ToDictionary(name => name, name => Read(hive, path + "\\" + name)),
                };
            }
        }

        private static void Write(RegistryKey hive, string path, Node node)
        {
            // The values are written and the key is closed before recursing into subkeys.
            using (var key = hive.CreateSubKey(path))
            {
                foreach (var value in node.Values)
                    key.SetValue(value.Key, value.Value);
            }
            foreach (var sub in node.Keys)
                Write(hive, path + "\\" + sub.Key, sub.Value);
        }

        private static void Restore(RegistryKey hive, string path, Node node)
        {
            // The tree is deleted first so values and subkeys added during the test do not
            // survive; false means a missing key raises no exception.
            hive.DeleteSubKeyTree(path, false);
            if (node != null)
                Write(hive, path, node);
        }

        public void Dispose()
        {
            Restore(Registry.CurrentUser, BelsaLorPath, _belsaLor);
            Restore(Registry.LocalMachine, JavaPath, _java);
        }
    }
}
