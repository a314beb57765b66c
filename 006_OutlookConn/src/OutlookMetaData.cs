/*
 * Plain settable data for one mail's metadata, covering identity, timestamps, addressing and
 * attachments, with no logic; each property keeps its default until set.
 */
using System;

namespace OutlookConn
{
    public class OutlookMetaData
    {
        public string Title { get; set; }
        public string Title2 { get; set; }
        public string MailId { get; set; }
        public string BoxId { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime AccessTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string Sender { get; set; }
        public string Receiver { get; set; }
        public string Cc { get; set; }
        public string MailPath { get; set; }
        public string AttachedFiles { get; set; }
    }
}
