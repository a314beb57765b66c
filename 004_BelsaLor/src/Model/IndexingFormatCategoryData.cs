/*
 * A list of indexing categories, with lists of extensions to add and to remove.
 */
namespace BelsaLor.Model
{
    using System.Collections.Generic;

    using BelsaLor.Enums;

    public class IndexingFormatCategoryData
    {
        public List<IndexingCategory> Category { get; set; }

        public List<string> RemoveExtensions { get; set; }

        public List<string> AddExtensions { get; set; }
    }
}
