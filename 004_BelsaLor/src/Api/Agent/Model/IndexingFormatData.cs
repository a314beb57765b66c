/*
 * Groups one host's indexing, search and intersect format settings with a map from each category
 * to its extension strings.
 */
namespace BelsaLor.Api.Agent.Model
{
    using System.Collections.Generic;

    using BelsaLor.Enums;
    using BelsaLor.Model;

    public class IndexingFormatData
    {
        public HostInfoData Host { get; set; }

        public IndexingFormatCategoryData Indexing { get; set; }

        public IndexingFormatCategoryData Search { get; set; }

        public IndexingFormatCategoryData Intersect { get; set; }

        public Dictionary<IndexingCategory, List<string>> CategoryInfo { get; set; }
    }
}
