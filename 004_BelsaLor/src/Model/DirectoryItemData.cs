/*
 * One file or folder entry in a listing, sortable by item type and then by name.
 */
namespace BelsaLor.Model
{
    using System;

    public class DirectoryItemData : IComparable<DirectoryItemData>
    {
        public DirectoryDataType ItemType { get; set; }

        public string Extension { get; set; }

        public long Length { get; set; }

        public string Name { get; set; }

        public DateTime ModifiedTime { get; set; }

        public string Path { get; set; }

        public string FileID { get; set; }

        public string ThumbnailPath { get; set; }

        /// <summary>
        /// Orders by the ItemType value first, then by a culture-sensitive comparison of Name; for
        /// example, two same-type items sort "a.txt" before "b.txt".
        /// </summary>
        public int CompareTo(DirectoryItemData other)
        {
            if (ItemType != other.ItemType)
            {
                return ItemType.CompareTo(other.ItemType);
            }

            return Name.CompareTo(other.Name);
        }
    }
}
