// Stand-in for the desktop agent (see Program.cs): its answers to the client's XML transactions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using KMSCC;

namespace KmsStandIn
{
    /// <summary>
    /// The XML transactions (opcode 2002), answered as kms_response/&lt;name&gt; from the served
    /// folder: search by file name and text, directory listings, drives, and the indexing folders,
    /// format and method, kept as they were last set. Times are milliseconds since 1970.
    /// </summary>
    public partial class Agent
    {
        private static readonly Dictionary<string, string[]> Categories = new Dictionary<string, string[]>
        {
            { "DOCUMENT", new[] { "doc", "docx", "hwp", "pdf", "ppt", "pptx", "txt", "xls", "xlsx" } },
            { "IMAGE", new[] { "bmp", "gif", "jpeg", "jpg", "png" } },
            { "MUSIC", new[] { "mp3", "wav", "wma" } },
            { "VIDEO", new[] { "avi", "mkv", "mp4", "wmv" } },
            { "CODE", new[] { "c", "cpp", "cs", "h", "java", "js", "py" } },
            { "ZIP", new[] { "7z", "rar", "zip" } },
        };

        private static readonly string[] TextExtensions = { "txt", "csv", "md", "xml", "html", "htm", "c", "cpp", "cs", "h", "java", "js", "py" };

        private readonly object _state = new object();
        private List<string> _indexingFolders;
        private List<string> _categories = Categories.Keys.ToList();
        private List<string> _addExtensions = new List<string>();
        private string _indexingMethod = "always";
        private string _indexingTime = "always";
        private DateTime _lastIndexing = DateTime.Now;

        private string Transaction(string name, XmlDocument request)
        {
            var body = request.SelectSingleNode("/kms_request/" + name);
            var sb = new StringBuilder();
            var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            w.WriteStartElement("kms_response");
            w.WriteStartElement(name);
            lock (_state)
            {
                switch (name)
                {
                    case "kms_getdirectoryinfo":
                        DirectoryInfo(w, Resolve(Text(body, "directorypath", Folder)));
                        break;
                    case "kms_getindexingdiskdrives":
                        w.WriteElementString("diskdrive", Folder + Path.DirectorySeparatorChar);
                        break;
                    case "kms_getindexingfolders":
                        foreach (var folder in IndexingFolders)
                            w.WriteElementString("folder", folder);
                        break;
                    case "kms_setindexingfolders":
                        _indexingFolders = body.SelectNodes("folder").Cast<XmlNode>().Select(n => Resolve(n.InnerText)).ToList();
                        break;
                    case "kms_getindexingformat":
                        IndexingFormat(w);
                        break;
                    case "kms_setindexingformat":
                        _categories = body.SelectNodes("indexing/categories/category").Cast<XmlNode>().Select(n => n.InnerText.ToUpperInvariant()).ToList();
                        _addExtensions = body.SelectNodes("indexing/addextensions/extension").Cast<XmlNode>().Select(n => n.InnerText).ToList();
                        break;
                    case "kms_get_indexingmethod":
                        w.WriteElementString("indexingmethod", _indexingMethod);
                        w.WriteElementString("indexingtime", _indexingTime);
                        break;
                    case "kms_set_indexingmethod":
                        _indexingMethod = Text(body, "indexingmethod", _indexingMethod);
                        _indexingTime = Text(body, "indexingtime", _indexingTime);
                        break;
                    case "kms_reportindexinginfo":
                        IndexingInfo(w);
                        break;
                    case "kms_setindexing":
                        if (Text(body, "command") != "create" && Text(body, "command") != "forceupdate")
                            throw new KMSException(KMSException.KIS_ERR_UNKNOWN_COMMAND, "unknown indexing command");
                        _lastIndexing = DateTime.Now;
                        break;
                    case "kms_search":
                        Search(w, body);
                        break;
                    default:
                        throw new KMSException(KMSException.ERR_WRONGTRANSACTIONNAME, "unknown transaction " + name);
                }
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.Flush();
            return sb.ToString();
        }

        private List<string> IndexingFolders => _indexingFolders ?? new List<string> { Folder };

        private static string Text(XmlNode node, string xpath, string defaultValue = "")
        {
            var found = node?.SelectSingleNode(xpath);
            return string.IsNullOrEmpty(found?.InnerText) ? defaultValue : found.InnerText;
        }

        private static long EpochMs(DateTime time) => (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        /// <summary>The category of a file's extension, lower-case ("document", ...), or "etc".</summary>
        private static string TypeOf(string file)
        {
            var extension = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
            return Categories.Where(c => c.Value.Contains(extension)).Select(c => c.Key.ToLowerInvariant()).FirstOrDefault() ?? "etc";
        }

        private void DirectoryInfo(XmlWriter w, string path)
        {
            if (!Directory.Exists(path))
                throw new KMSException(KMSException.ERR_NOTFOUNDDIRECTORY, "directory not found");
            w.WriteElementString("currentpath", path);
            w.WriteElementString("parentpath", path == Folder ? "" : Path.GetDirectoryName(path));
            foreach (var dir in Directory.GetDirectories(path))
            {
                w.WriteStartElement("item");
                w.WriteElementString("path", dir);
                w.WriteElementString("type", "D");
                w.WriteElementString("name", Path.GetFileName(dir));
                w.WriteEndElement();
            }
            foreach (var file in new System.IO.DirectoryInfo(path).GetFiles())
            {
                w.WriteStartElement("item");
                w.WriteElementString("path", file.FullName);
                w.WriteElementString("type", "F");
                w.WriteElementString("name", file.Name);
                w.WriteElementString("ext", file.Extension.TrimStart('.'));
                w.WriteElementString("length", file.Length.ToString());
                w.WriteElementString("modifiedtime", EpochMs(file.LastWriteTime).ToString());
                w.WriteEndElement();
            }
        }

        private void IndexingFormat(XmlWriter w)
        {
            foreach (var part in new[] { "indexing", "search", "intersect" })
            {
                w.WriteStartElement(part);
                w.WriteStartElement("categories");
                foreach (var category in _categories)
                    w.WriteElementString("category", category);
                w.WriteEndElement();
                w.WriteStartElement("removeextensions");
                w.WriteEndElement();
                w.WriteStartElement("addextensions");
                foreach (var extension in _addExtensions)
                    w.WriteElementString("extension", extension);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteStartElement("categoryinfo");
            foreach (var category in Categories)
            {
                w.WriteStartElement("category");
                w.WriteElementString("name", category.Key);
                foreach (var extension in category.Value)
                    w.WriteElementString("extension", extension);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private IEnumerable<string> IndexedFiles()
        {
            return IndexingFolders.Where(Directory.Exists)
                .SelectMany(folder => Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                .Distinct()
                .Where(file => _categories.Contains(TypeOf(file).ToUpperInvariant()) || _addExtensions.Contains(Path.GetExtension(file).TrimStart('.').ToLowerInvariant()) || TypeOf(file) == "etc");
        }

        private void IndexingInfo(XmlWriter w)
        {
            var count = IndexedFiles().Count();
            w.WriteStartElement("indexinginfo");
            w.WriteElementString("target", "file");
            w.WriteElementString("devicekey", Key);
            w.WriteElementString("entrycount", count.ToString());
            w.WriteElementString("totalcount", count.ToString());
            w.WriteElementString("status", "done");
            w.WriteElementString("proccount", count.ToString());
            w.WriteElementString("lastindexingtime", EpochMs(_lastIndexing).ToString());
            w.WriteElementString("nextindexingtime", EpochMs(_lastIndexing.AddHours(1)).ToString());
            w.WriteElementString("bulkrepeatperiod", "60");
            w.WriteElementString("bulkstarttime", "0");
            w.WriteEndElement();
        }

        /// <summary>
        /// Files whose name or text holds the keyword, in the range of types and the dates asked,
        /// by date ("latest") or by the number of hits, a page of them.
        /// </summary>
        private void Search(XmlWriter w, XmlNode body)
        {
            var keyword = Text(body, "keyword");
            var range = Text(body, "range", "all").Split('|');
            var start = Text(body, "condition/start");
            var end = Text(body, "condition/end");
            var open = Text(body, "highlightstyle/starttag", "<b>");
            var close = Text(body, "highlightstyle/endtag", "</b>");
            var summarySize = int.Parse(Text(body, "summarysize", "200"));
            var page = int.Parse(Text(body, "searchtarget/page", "0"));
            var maxCount = int.Parse(Text(body, "searchtarget/maxcount", "10"));
            var pattern = new Regex(Regex.Escape(keyword), RegexOptions.IgnoreCase);

            var hits = IndexedFiles()
                .Where(file => range.Contains("all") || range.Contains(TypeOf(file)))
                .Where(file => InDates(File.GetLastWriteTime(file), start, end))
                .Select(file => new { File = file, Text = ReadText(file) })
                .Select(f => new { f.File, f.Text, Count = pattern.Matches(Path.GetFileName(f.File)).Count * 10 + pattern.Matches(f.Text).Count })
                .Where(f => keyword.Length > 0 && f.Count > 0)
                .ToList();
            hits = Text(body, "sort") == "latest"
                ? hits.OrderByDescending(f => File.GetLastWriteTime(f.File)).ToList()
                : hits.OrderByDescending(f => f.Count).ThenBy(f => f.File).ToList();

            w.WriteStartElement("searchtarget");
            w.WriteElementString("target", Text(body, "searchtarget/target", "pc"));
            w.WriteElementString("devicekey", Text(body, "searchtarget/devicekey"));
            w.WriteElementString("highlightkeyword", keyword);
            w.WriteElementString("page", page.ToString());
            w.WriteElementString("maxcount", maxCount.ToString());
            w.WriteElementString("totalcount", hits.Count.ToString());
            var index = page * maxCount;
            foreach (var hit in hits.Skip(page * maxCount).Take(maxCount))
            {
                var name = Path.GetFileName(hit.File);
                var mark = new MatchEvaluator(m => open + m.Value + close);
                var at = hit.Text.Length == 0 ? -1 : pattern.Match(hit.Text).Index;
                var snippet = at < 0 ? hit.Text : hit.Text.Substring(Math.Max(0, at - summarySize / 2));
                snippet = snippet.Substring(0, Math.Min(summarySize, snippet.Length));
                w.WriteStartElement("item");
                w.WriteElementString("index", (index++).ToString());
                w.WriteElementString("type", TypeOf(hit.File));
                w.WriteElementString("attached", "false");
                w.WriteElementString("extension", Path.GetExtension(hit.File).TrimStart('.'));
                w.WriteElementString("filename", name);
                w.WriteElementString("filenamehighlight", pattern.Replace(name, mark));
                w.WriteElementString("url", hit.File);
                w.WriteElementString("size", new FileInfo(hit.File).Length.ToString());
                w.WriteElementString("summary", pattern.Replace(snippet, mark));
                w.WriteElementString("modifytime", EpochMs(File.GetLastWriteTime(hit.File)).ToString());
                w.WriteElementString("location", Path.GetDirectoryName(hit.File));
                w.WriteElementString("resolution", "");
                w.WriteElementString("folder", Path.GetDirectoryName(hit.File));
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        private static bool InDates(DateTime modified, string start, string end)
        {
            var day = modified.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return (start.Length == 0 || string.CompareOrdinal(day, start) >= 0) && (end.Length == 0 || string.CompareOrdinal(day, end) <= 0);
        }

        private static string ReadText(string file)
        {
            return TextExtensions.Contains(Path.GetExtension(file).TrimStart('.').ToLowerInvariant()) ? File.ReadAllText(file) : "";
        }

        /// <summary>A PNG of the image at most width × height, in a file the transfer then deletes.</summary>
        private string Thumbnail(string file, int width, int height)
        {
            try
            {
                using (var image = Image.FromFile(file))
                {
                    var scale = Math.Min((double)width / image.Width, (double)height / image.Height);
                    using (var thumb = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                    {
                        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
                        thumb.Save(path, ImageFormat.Png);
                        return path;
                    }
                }
            }
            catch (Exception)
            {
                throw new KMSException(KMSException.ERR_FAILCREATETHUMBNAIL, "no thumbnail for " + Path.GetFileName(file));
            }
        }
    }
}
