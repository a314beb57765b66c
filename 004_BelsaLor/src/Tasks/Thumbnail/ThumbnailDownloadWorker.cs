/*
 * Base for thumbnail downloads, with a nested factory that picks the subclass from the device
 * kind. ExecuteDownload is the single entry point: it stores the search result item, sets SavePath
 * through InitSavePath and SaveFileName through InitSaveFileName, then calls the subclass's
 * DoDownload with both values. It returns the two joined with a backslash as the full path of the
 * file. Subclasses can override the two Init methods and read DeviceInfo and SearchResultItem in
 * DoDownload, because both are set before it runs.
 */
using System;
using System.Reflection;
using AppFramework.Utils;
using BelsaLor.Api.Agent.Model;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using log4net;

namespace BelsaLor.Tasks.Thumbnail
{
    public abstract class ThumbnailDownloadWorker
    {
        protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal static class ThumbnailDownloaderFactory
        {
            public static ThumbnailDownloadWorker CreateThumbnailDownloader(DeviceInfoData device)
            {
                // Windows and Mac devices share the agent downloader, and any device kind not
                // listed here throws instead of returning null.
                switch (device.DeviceKind)
                {
                    case DeviceKind.Windows:
                    case DeviceKind.Mac:
                        return new ThumbnailDownloaderAgent(device);
                    case DeviceKind.GoogleDrive:
                        return new ThumbnailDownloaderGoogleDrive(device);
                    case DeviceKind.Dropbox:
                        return new ThumbnailDownloaderDropbox(device);
                    default:
                        throw new Exception("Do not support thumbnail download");
                }
            }
        }

        public DeviceInfoData DeviceInfo { get; private set; }

        public SearchResultItemData SearchResultItem { get; private set; }

        public string SavePath { get; private set; }

        public string SaveFileName { get; private set; }

        /// <summary>
        /// Constructure
        /// </summary>
        protected ThumbnailDownloadWorker(DeviceInfoData device)
        {
            DeviceInfo = device;
        }

        /// <summary>
        /// 저장 폴더패스 초기화
        /// </summary>
        /// <remarks>Default : Dummy Folder</remarks>
        protected virtual void InitSavePath()
        {
            SavePath = EnvConfigUser.Instance.DummyFolder;
        }

        /// <summary>
        /// 저장 파일명
        /// </summary>
        /// <remarks>Default : 원격 파일명</remarks>
        protected virtual void InitSaveFileName()
        {
            // This reads SearchResultItem, so it must run after ExecuteDownload has set it; the
            // GUID prefix keeps names unique in a shared folder, for example "<guid>_photo.jpg"
            // for a URL ending in photo.jpg.
            SaveFileName = Guid.NewGuid() + "_" + FileUtil.GetFileName(SearchResultItem.Url);
        }

        /// <summary>
        /// 다운로드 하기
        /// </summary>
        /// <param name="item">검색 결과 항목</param>
        /// <returns>다운로드 받은 파일 full 경로</returns>
        public string ExecuteDownload(SearchResultItemData item)
        {
            // The item is stored before the null check, so a call with null leaves
            // SearchResultItem null when it throws.
            SearchResultItem = item;
            if (SearchResultItem == null)
            {
                throw new Exception("search result item data is requied");
            }
            // The path and the name must both be set before DoDownload, because subclasses write
            // to exactly these values.
            InitSavePath();
            InitSaveFileName();
            DoDownload(SavePath, SaveFileName);
            return string.Format("{0}\\{1}", SavePath, SaveFileName);
        }

        protected abstract void DoDownload(string savePath, string saveFileName);
    }
}
