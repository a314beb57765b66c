/*
 * Event payload reporting a byte count: the constructor's totalBytes argument is exposed as
 * DownloadBytes.
 */
using System;

namespace BelsaLor.Api.ThirdParty.GoogleDrive
{
    public class GoogleDriveDownloadProgressArgs : EventArgs
    {
        public long DownloadBytes { get; private set; }

        public GoogleDriveDownloadProgressArgs(long totalBytes)
        {
            this.DownloadBytes = totalBytes;
        }
    }
}
