/*
 * Downloads from an IMAP account, either one attachment or a whole message saved as an .eml file.
 * The server, port, login, password and SSL flag come from decrypting the device's AuthKey, and
 * each download opens its own ImapClient. To save a message, a copy of it is sent with SmtpClient
 * into a pickup directory. SmtpClient writes it there as an .eml file, which is then copied into
 * the target stream. The Save extension method connects this to a file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using BelsaLor.Api.Was.Model;
using BelsaLor.Env;
using BelsaLor.Utils;
using KMSCC.Network;
using S22.Imap;

namespace BelsaLor.Tasks.Download
{
    public class DownloadImap : DownloadBackgroundWorker
    {
        public DownloadImap(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
        }

        protected override void OnDoDownloadWork(string downloadFileName)
        {
            if (DownloadWorkInfo.Attached)
            {
                DownloadAttachedFile(downloadFileName);
            }
            else
            {
                DownloadEmlFile(downloadFileName);
            }
        }

        private void DownloadAttachedFile(string downloadFileName)
        {
            using var imap = GetIMapClient();
            // The Url holds "uid#index"; for example, "1234#0" means the first attachment of
            // message 1234. A Url without "#" fails when the index is read.
            var urlData = DownloadWorkInfo.Url.Split('#');
            var uid = urlData[0];
            var index = urlData[1];
            var message = imap.GetMessage(Convert.ToUInt32(uid), true);
            var attachment = message.Attachments[Convert.ToInt32(index)];
            // The whole attachment is held in memory, in a buffer sized from the stream length.
            var bytes = new byte[attachment.ContentStream.Length];
            attachment.ContentStream.Read(bytes, 0, (int)attachment.ContentStream.Length);
            var file = string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName);
            // The base class chose a name that did not exist, so OpenOrCreate creates a new file
            // here.
            var bw = new BinaryWriter(new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None));
            try
            {
                bw.Write(bytes);
            }
            finally
            {
                if (bw != null)
                {
                    bw.Dispose();
                }
            }
        }

        private void DownloadEmlFile(string downloadFileName)
        {
            using var imap = GetIMapClient();
            // For a whole message, the Url is just the message uid.
            var message = imap.GetMessage(Convert.ToUInt32(DownloadWorkInfo.Url), true);
            var file = string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName);

            var saveMessage = GetSaveMailMessage(message);
            saveMessage.Save(file);
        }

        private ImapClient GetIMapClient()
        {
            // The decrypted text holds five fields in this order: server, port, login, password
            // and SSL flag, separated by the delimiter below.
            var accountInfo = KMSParam.AESDecrypt128(Device.AuthKey);
            var splitKey = new List<string>()
            {
                "[[0308]]"
            }.ToArray();
            // Empty fields are removed, so one empty value would shift every later field into the
            // wrong slot.
            var accountInfoSplits = accountInfo.Split(splitKey, StringSplitOptions.RemoveEmptyEntries);

            var mailServerAddress = accountInfoSplits[0];
            var mailServerPort = Convert.ToInt32(accountInfoSplits[1]);
            var id = accountInfoSplits[2];
            var password = accountInfoSplits[3];
            var enableSsl = Convert.ToBoolean(accountInfoSplits[4]);

            return new ImapClient(mailServerAddress, mailServerPort, id, password, AuthMethod.Login, enableSsl);
        }

        /// <summary>
        /// Each call writes into its own GUID-named folder under DummyFolder. Single then finds
        /// exactly this message's file, and throws if there is none or more than one.
        /// </summary>
        internal static void ToEMLStream(MailMessage msg, Stream str)
        {
            using (var client = new SmtpClient())
            {
                var g = Guid.NewGuid();
                var pickupDirectory = EnvConfigUser.Instance.DummyFolder;
                pickupDirectory = Path.Combine(pickupDirectory, g.ToString());
                if (!Directory.Exists(pickupDirectory))
                    Directory.CreateDirectory(pickupDirectory);

                client.UseDefaultCredentials = true;
                // With a pickup directory, nothing is sent over the network; SmtpClient writes the
                // message to a file instead.
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = pickupDirectory;
                client.Send(msg);

                var file = Directory.GetFiles(pickupDirectory);
                var singleFile = file.Single();
                using (var fileStream = new FileStream(singleFile, FileMode.Open))
                {
                    fileStream.CopyTo(str);
                }

                #region DeleteSentEmlFile

                // Cleanup deletes every subfolder of DummyFolder, not only this call's, and any
                // failure is ignored.
                try
                {
                    File.Delete(singleFile);
                    var di = new DirectoryInfo(EnvConfigUser.Instance.DummyFolder);

                    foreach (var subdi in di.GetDirectories())
                    {
                        subdi.Delete(true);
                    }
                }
                catch
                {
                    //파일이 사용중에 있는 경우때문에 tmp 파일들이 쌓이게 된다
                    //그 경우에는 프로그램을 다시 시작할때 지워주는걸로 한다
                }

                #endregion
            }
        }

        /// <summary>
        /// Builds a new message from the fetched one's sender, subject, body, To, Bcc, attachments,
        /// reply-to list and headers. The attachment objects are shared, not copied.
        /// </summary>
        private MailMessage GetSaveMailMessage(MailMessage msg)
        {
            var newMsg = new MailMessage
            {
                IsBodyHtml = msg.IsBodyHtml,
                From = msg.From,
                Subject = msg.Subject,
                SubjectEncoding = msg.SubjectEncoding,
                Priority = msg.Priority,
                Sender = msg.Sender,
                Body = msg.Body,
                BodyEncoding = msg.BodyEncoding
            };

            foreach (var to in msg.To)
            {
                newMsg.To.Add(to);
            }

            foreach (var bcc in msg.Bcc)
            {
                newMsg.Bcc.Add(bcc);
            }

            foreach (var attachments in msg.Attachments)
            {
                newMsg.Attachments.Add(attachments);
            }

            foreach (var key in msg.Headers.AllKeys)
            {
                var value = msg.Headers.Get(key);
                // Every header is carried over except Content-Transfer-Encoding.
                if (!key.Equals("Content-Transfer-Encoding"))
                {
                    newMsg.Headers.Add(key, value);
                }
            }

            foreach (var reply in msg.ReplyToList)
            {
                newMsg.ReplyToList.Add(reply);
            }


            return newMsg;
        }
    }

    /// <summary>
    /// File.Create truncates any existing file at the path before the message is written.
    /// </summary>
    public static class MailMessageSaveExtension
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
