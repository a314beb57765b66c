/*
 * Downloads a Dropbox file in 1 MB byte ranges through DropNet. The first range creates the target
 * file and each later range is appended to it. Progress is reported after every range except the
 * last, and the loop also ends if a range comes back null.
 */
using System;
using System.IO;
using DropNet;
using BelsaLor.Api.Was.Model;
using BelsaLor.Env;
using BelsaLor.Utils;

namespace BelsaLor.Tasks.Download
{
    public class DownloadDropbox : DownloadBackgroundWorker
    {
        public DownloadDropbox(DeviceInfoData device)
            : base(device)
        {
        }

        protected override void OnDoDownloadPreProcessing()
        {
        }

        protected override void OnDoDownloadWork(string downloadFileName)
        {
            var client = new DropNetClient(EnvServer.Instance.DropboxKey, EnvServer.Instance.DropboxSecret, Device.AuthKey);
            var bufferSize = 1048576; //1MB
            var filePath = string.Format("{0}\\{1}", DownloadFolderPath, downloadFileName);

            //현재 다운로드 파일의 사이즈를 가져와 버퍼사이즈를 정한다
            var mData = client.GetMetaData(DownloadWorkInfo.Url);
            var fileSize = mData.Bytes;
            if (fileSize > bufferSize)
            {
                bufferSize = 1048576;
            }

            // Every range is requested for the revision read here, so all pieces come from one
            // version of the file.
            var mRev = mData.Rev;
            long startByte = 0;
            // Example for 2,500,000 bytes: ranges 0 to 1,048,576, then 1,048,577 to 2,097,152,
            // then 2,097,153 to 2,500,000 after the cap below. A file under 1 MB is fetched in one
            // request.
            long endByte = bufferSize;
            byte[] mByte;
            while ((mByte = client.GetFile(DownloadWorkInfo.Url, startByte, endByte, mRev)) != null)
            {
                // The first range creates or truncates the file; later ranges open it for
                // appending.
                if (startByte == 0)
                {
                    using (var bw = new BinaryWriter(File.Create(filePath)))
                    {
                        bw.Write(mByte);
                    }
                }
                else
                {
                    var fs = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.None);
                    using (var bw = new BinaryWriter(fs))
                    {
                        bw.Write(mByte);
                    }
                }

                // The last range is written and the loop ends before any progress is reported for
                // it.
                if (endByte >= fileSize)
                {
                    break;
                }
                // After the first range in the example above, this is 1,048,576 / 2,500,000, about
                // 42 percent.
                var progressPercentage = Convert.ToInt32((endByte / (double)fileSize) * 100.0);
                ReportProgress(progressPercentage);

                //다음 최대 사이즈보다 남아있는 파일 사이즈가 작을 경우,
                //최대 사이즈를 파일의 사이즈로 설정
                startByte = endByte + 1L;
                endByte += bufferSize;

                if (endByte > fileSize)
                {
                    endByte = fileSize;
                }
            }
        }
    }
}
