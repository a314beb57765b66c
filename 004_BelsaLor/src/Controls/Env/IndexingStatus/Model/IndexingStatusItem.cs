/*
 * One indexing-status row per device: display strings, the status as WPF inline elements, and a
 * flag enabling initialization.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace BelsaLor.Controls.Env.IndexingStatus.Model
{
    public class IndexingStatusItem
    {
        public string DeviceName { get; set; }
        public List<Inline> DeviceStatus { get; set; }
        public string DeviceLatestIndexingTime { get; set; }
        public string DeviceIndexingPeriod { get; set; }
        public string IndexingCount { get; set; }
        public bool IsEnableInit { get; set; }
    }
}
