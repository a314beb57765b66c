using System;

namespace BelsaLor.Exceptions.Download
{
    /// <summary>
    /// An Evernote note has no file to preview; it is shown on the web, at PreviewUrl.
    /// </summary>
    [Serializable]
    public class EvernoteNotSupportPreviewException : DownloadException
    {
        public EvernoteNotSupportPreviewException(string previewUrl) : base(previewUrl)
        {
            PreviewUrl = previewUrl;
        }

        public string PreviewUrl { get; private set; }
    }
}
