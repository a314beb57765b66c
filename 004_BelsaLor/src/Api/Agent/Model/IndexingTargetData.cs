/*
 * Flags which file categories are selected, with EtcExtensionList holding extension strings
 * alongside the Etc flag.
 */
namespace BelsaLor.Api.Agent.Model
{
    using System.Collections.Generic;
    public class IndexingTargetData
    {
        public bool Document { get; set; }

        public bool Image { get; set; }

        public bool Music { get; set; }

        public bool Video { get; set; }

        public bool Code { get; set; }

        public bool Zip { get; set; }

        public bool Etc { get; set; }

        public List<string> EtcExtensionList { get; set; }
    }
}
