/*
 * Holds one pairing of an indexing method with an indexing time.
 */
using BelsaLor.Enums;

namespace BelsaLor.Api.Agent.Model
{
    public class IndexingMethodData
    {
        public IndexingMethodType IndexingMethod { get; set; }
        public IndexingTimeType IndexingTime { get; set; }
    }
}
