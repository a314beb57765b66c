/*
 * Holds the fields a download needs, taken either from a search result or from a directory listing
 * entry, so download code can treat both sources the same way.
 */
using BelsaLor.Api.Agent.Model;
using BelsaLor.Enums;
using BelsaLor.Model;
using BelsaLor.Utils;

namespace BelsaLor.Tasks.Download
{
    public class DownloadWorkInfoData
    {
        public string Url { get; set; }
        public string Type { get; set; }
        public bool Attached { get; set; }
        public long Size { get; set; }
        public string FileName { get; set; }

        public DownloadWorkInfoData(SearchResultItemData item)
        {
            this.Url = item.Url;
            this.Type = item.Type;
            this.Attached = item.Attached;
            this.Size = item.Size;
            this.FileName = item.FileName;
        }

        public DownloadWorkInfoData(DirectoryItemData item)
        {
            // A directory entry uses its path as the URL, derives its type from the file
            // extension, and is never treated as an attachment.
            this.Url = item.Path;
            this.Type = FileUtil.GetFileType(item.Extension);
            this.Attached = false;
            this.Size = item.Length;
            this.FileName = item.Name;
        }
    }
}
