namespace BelsaLor.Utils
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;

    using BelsaLor.Env;

    public static class MailMessageExtensions
    {
        /// <summary>
        /// Writes the message as an .eml file.
        /// </summary>
        public static void Save(this MailMessage message, string path)
        {
            using (var stream = File.Create(path))
            {
                ToEMLStream(message, stream);
            }
        }

        /// <summary>
        /// Writes the message as .eml through an SMTP pickup folder: the send drops exactly one
        /// file into a new GUID folder, and that file is copied to the stream.
        /// </summary>
        private static void ToEMLStream(MailMessage msg, Stream str)
        {
            using (var client = new SmtpClient())
            {
                var g = Guid.NewGuid();
                var pickupDirectory = EnvConfigUser.Instance.DummyFolder;
                pickupDirectory = Path.Combine(pickupDirectory, g.ToString());
                if (!Directory.Exists(pickupDirectory))
                    Directory.CreateDirectory(pickupDirectory);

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

                // After copying, the file and every subfolder of the dummy folder are removed.
                // Failures are ignored, and leftovers are cleared on the next start.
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
    }
}
