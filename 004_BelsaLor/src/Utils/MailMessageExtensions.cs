namespace BelsaLor.Utils
{
    using System.IO;
    using System.Net.Mail;

    using BelsaLor.Tasks.Download;

    public static class MailMessageExtensions
    {
        /// <summary>
        /// Writes the message as an .eml file.
        /// </summary>
        public static void Save(this MailMessage message, string path)
        {
            using (var stream = File.Create(path))
            {
                DownloadImap.ToEMLStream(message, stream);
            }
        }
    }
}
