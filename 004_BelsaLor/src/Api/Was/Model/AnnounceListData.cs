/*
 * Holds a list of announcements together with a total count carried alongside it.
 */
namespace BelsaLor.Api.Was.Model
{
    using System.Collections.Generic;

    using BelsaLor.Model;

    public class AnnounceListData
    {
        public int TotalCount { get; set; }

        public List<AnnounceData> AnnounceList { get; set; }
    }
}
