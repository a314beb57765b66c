/*
 * Holds one indexing source's counts, status and schedule for a host. Records sort by the kind of
 * source named in Target, so a sorted list always shows the kinds in the same fixed order.
 */
namespace BelsaLor.Api.Agent.Model
{
    using System;

    using BelsaLor.Enums;
    using BelsaLor.Model;

    public class DeviceIndexingStatusData : IComparable<DeviceIndexingStatusData>
    {
        /// <summary>
        /// A kind's position in this array is its sort rank, and Target must equal the entry
        /// exactly, including letter case.
        /// </summary>
        private readonly string[] _sort = { "file", "mail", "dropbox", "googledrive", "evernote", "pop3" };

        public string Name { get; set; }

        public string Target { get; set; }

        public string TargetName { get; set; }

        public long EntryCount { get; set; }

        public long TotalCount { get; set; }

        public long ProcCount { get; set; }

        public IndexingStatus Status { get; set; }

        public DateTime LastIndexingTime { get; set; }

        public DateTime NextIndexingTime { get; set; }

        public int BulkRepeatPeriod { get; set; }

        public int BulkStartTime { get; set; }

        public object Tag { get; set; }

        public HostInfoData Host { get; set; }

        private int GetSortIndex()
        {
            for (int i = 0; i < _sort.Length; i++)
            {
                if (_sort[i] == this.Target)
                {
                    return i;
                }
            }

            // A Target not in the list, null included, ranks 100, after all six listed kinds; for
            // example "pop3" ranks 5.
            return 100;
        }

        public int CompareTo(DeviceIndexingStatusData other) => this.GetSortIndex().CompareTo(other.GetSortIndex());
    }
}
