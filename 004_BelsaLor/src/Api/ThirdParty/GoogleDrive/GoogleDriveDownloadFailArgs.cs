/*
 * Event payload wrapping the exception from a failed download, set once and read-only afterwards.
 */
using System;

namespace BelsaLor.Api.ThirdParty.GoogleDrive
{
    public class GoogleDriveDownloadFailArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public GoogleDriveDownloadFailArgs(Exception e)
        {
            this.Exception = e;
        }
    }
}
