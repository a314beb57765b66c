/*
 * Exception type for download failures, with an optional message.
 */
using System;

namespace BelsaLor.Exceptions.Download
{
    [Serializable()]
    public class DownloadException : Exception
    {
        public DownloadException() : base() { }
        public DownloadException(string msg) : base(msg) { }
    }
}
