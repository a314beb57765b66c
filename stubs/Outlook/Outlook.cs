// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook): Outlook is a host
// program this machine lacks. Only the types and members OutlookConn calls. The mailbox is a folder
// tree named by the environment variable OUTLOOK_MAILBOX:
//   <mailbox>/<store>/<folder>/<subfolder>/...    a store is a top folder, a mail folder a subfolder
//   <folder>/<name>.mail                          a mail: header lines (Subject, From, To, Cc, Date),
//                                                 a blank line, then the HTML body
//   <folder>/<name>.attachments/<file>            its attachments, in name order
// An EntryID is the path below the mailbox, a StoreID the store's folder name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// GetNamespace throws a COMException when the type is not "MAPI" or OUTLOOK_MAILBOX names no
    /// existing folder; it never starts or attaches to a running Outlook.
    /// </summary>
    public class Application
    {
        public NameSpace GetNamespace(string type)
        {
            var root = Environment.GetEnvironmentVariable("OUTLOOK_MAILBOX");
            if (type != "MAPI" || string.IsNullOrEmpty(root) || !Directory.Exists(root))
                throw new COMException("No mailbox: set OUTLOOK_MAILBOX to a mailbox folder");
            return new NameSpace(Path.GetFullPath(root).TrimEnd('/'));
        }
    }

    public class NameSpace
    {
        internal readonly string Root;

        internal NameSpace(string root)
        {
            Root = root;
        }

        public Stores Stores => new Stores(Directory.GetDirectories(Root).OrderBy(d => d).Select(d => new Store(this, Path.GetFileName(d))));

        internal string PathOf(string entryId) => Path.Combine(Root, entryId.Replace('\\', '/'));

        internal string EntryIdOf(string path) => path.Substring(Root.Length + 1);

        public Folder GetFolderFromID(string entryId)
        {
            if (!Directory.Exists(PathOf(entryId)))
                throw new COMException("The folder " + entryId + " was not found");
            return new Folder(this, PathOf(entryId));
        }

        public dynamic GetItemFromID(string entryId, string storeId)
        {
            var path = PathOf(entryId);
            if (!File.Exists(path) || entryId.Split('/')[0] != storeId)
                throw new COMException("The item " + entryId + " was not found in store " + storeId);
            return new MailItem(this, path);
        }

        public Store GetStoreFromID(string storeId)
        {
            if (!Directory.Exists(PathOf(storeId)))
                throw new COMException("The store " + storeId + " was not found");
            return new Store(this, storeId);
        }
    }

    public class Stores : IEnumerable
    {
        private readonly List<Store> _stores;
        internal Stores(IEnumerable<Store> stores) { _stores = stores.ToList(); }
        public IEnumerator GetEnumerator() => _stores.GetEnumerator();
    }

    public class Store
    {
        private readonly NameSpace _ns;
        internal Store(NameSpace ns, string storeId) { _ns = ns; StoreID = storeId; }
        public string StoreID { get; }
        /// <summary>
        /// DisplayName equals StoreID, the store's folder name, whereas Outlook's StoreID is a long
        /// opaque identifier distinct from the display name.
        /// </summary>
        public string DisplayName => StoreID;
        public Folder GetRootFolder() => new Folder(_ns, _ns.PathOf(StoreID));
    }

    public class Folders : IEnumerable
    {
        private readonly List<Folder> _folders;
        internal Folders(IEnumerable<Folder> folders) { _folders = folders.ToList(); }
        public int Count => _folders.Count;
        public IEnumerator GetEnumerator() => _folders.GetEnumerator();
    }

    public class Folder
    {
        private readonly NameSpace _ns;
        private readonly string _path;

        internal Folder(NameSpace ns, string path) { _ns = ns; _path = path; }

        public string EntryID => _ns.EntryIdOf(_path);
        public string StoreID => EntryID.Split('/')[0];
        public string Name => Path.GetFileName(_path);
        public string FullFolderPath => "\\\\" + EntryID.Replace('/', '\\');

        /// <summary>The parent folder; a store's top folder has the namespace as its parent.</summary>
        public object Parent => EntryID.Contains("/") ? new Folder(_ns, Path.GetDirectoryName(_path)) : (object)_ns;

        public Folders Folders => new Folders(Directory.GetDirectories(_path)
            .Where(d => !d.EndsWith(".attachments")).OrderBy(d => d).Select(d => new Folder(_ns, d)));

        public Items Items => new Items(Directory.GetFiles(_path, "*.mail").OrderBy(f => f).Select(f => new MailItem(_ns, f)));
    }

    public class Items : IEnumerable
    {
        private readonly List<MailItem> _items;
        internal Items(IEnumerable<MailItem> items) { _items = items.ToList(); }
        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections are.</summary>
        public dynamic this[object index] => _items[Convert.ToInt32(index) - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class MailItem
    {
        private readonly NameSpace _ns;
        private readonly string _path;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal MailItem(NameSpace ns, string path)
        {
            _ns = ns;
            _path = path;
            var lines = File.ReadAllLines(path);
            int i = 0;
            for (; i < lines.Length && lines[i].Length > 0; i++)
            {
                var colon = lines[i].IndexOf(':');
                if (colon > 0) _headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            HTMLBody = string.Join("\n", lines.Skip(i + 1));
        }

        private string Header(string name) => _headers.TryGetValue(name, out var value) ? value : "";

        public string EntryID => _ns.EntryIdOf(_path);
        public dynamic Parent => new Folder(_ns, Path.GetDirectoryName(_path));
        public string Subject => Header("Subject");
        public string SenderEmailAddress => Header("From");
        public string CC => Header("Cc");
        public string HTMLBody { get; }

        /// <summary>
        /// A mail file with no Date header gives an empty string here, so DateTime.Parse throws a
        /// FormatException, whereas Outlook always has a received time.
        /// </summary>
        public DateTime ReceivedTime => DateTime.Parse(Header("Date"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

        public Recipients Recipients => new Recipients(Header("To").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(a => new Recipient(a.Trim())));

        public Attachments Attachments
        {
            get
            {
                var folder = Path.ChangeExtension(_path, ".attachments");
                var files = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToList() : new List<string>();
                return new Attachments(files.Select((f, n) => new Attachment(n + 1, f)));
            }
        }
    }

    public class Recipients : IEnumerable
    {
        private readonly List<Recipient> _recipients;
        internal Recipients(IEnumerable<Recipient> recipients) { _recipients = recipients.ToList(); }
        public IEnumerator GetEnumerator() => _recipients.GetEnumerator();
    }

    public class Recipient
    {
        internal Recipient(string address) { Address = address; }
        public string Address { get; }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> _attachments;
        internal Attachments(IEnumerable<Attachment> attachments) { _attachments = attachments.ToList(); }
        public int Count => _attachments.Count;

        /// <summary>1-based, as Outlook's collections are.</summary>
        public Attachment this[int index] => _attachments[index - 1];

        public IEnumerator GetEnumerator() => _attachments.GetEnumerator();
    }

    public class Attachment
    {
        private readonly string _path;
        internal Attachment(int index, string path) { Index = index; _path = path; }
        public int Index { get; }
        public string FileName => Path.GetFileName(_path);
        public void SaveAsFile(string path) => File.Copy(_path, path, true);
    }
}
