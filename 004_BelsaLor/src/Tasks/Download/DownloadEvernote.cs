/*
 * Saves an Evernote item under the name the base class chose. An attachment is fetched as a
 * resource and written as raw bytes. A note is fetched as content text and written as a text file.
 */
using System.IO;
using BelsaLor.Api.Was.Model;
using BelsaLor.Api.ThirdParty.Evernote;

namespace BelsaLor.Tasks.Download
{
    public class DownloadEvernote : DownloadBackgroundWorker
    {

        public DownloadEvernote(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
        }

        protected override void OnDoDownloadWork(string downloadFileName)
        {
            var api = new EvernoteApi(Device.AuthKey);
            var filePath = string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName);

            if (DownloadWorkInfo.Attached)
            {
                var byteArray = api.DownloadResource(DownloadWorkInfo.Url);

                using (var bw = new BinaryWriter(File.Create(filePath)))
                {
                    bw.Write(byteArray);
                }
            }
            else
            {
                var content = api.GetContent(DownloadWorkInfo.Url);
                // WriteAllText replaces any existing file and writes UTF-8 without a byte order
                // mark.
                File.WriteAllText(filePath, content);
            }
        }
    }
}
