/*
 * One directory listing: its current path, its parent path and the items it contains.
 */
namespace BelsaLor.Model
{
    using System.Collections.Generic;

    public class DirectoryInfoData
    {
        public string CurrentPath { get; set; }

        public string ParentPath { get; set; }

        public List<DirectoryItemData> Items { get; set; }
    }
}
