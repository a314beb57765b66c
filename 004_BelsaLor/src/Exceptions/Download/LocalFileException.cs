using System;

namespace BelsaLor.Exceptions.Download
{
    /// <summary>
    /// The file asked for lies on this PC, at Path, and is opened there rather than downloaded.
    /// </summary>
    [Serializable]
    public class LocalFileException : DownloadException
    {
        public LocalFileException(string path) : base(path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}
