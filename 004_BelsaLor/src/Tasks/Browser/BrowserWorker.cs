/*
 * Lists a folder on a device as a DirectoryInfoData, with BrowserFactory choosing how to do it for
 * each device kind. Windows and Mac folders come from the device's agent, Dropbox folders come
 * from DropNet metadata, and Google Drive folders are looked up by file id through DriveApis. The
 * cloud browsers turn each remote entry into a DirectoryItemData, sort the list, and fill in the
 * current and parent paths so a caller can move up and down. Each call builds its own client from
 * the device's AuthKey, so calls share no state beyond the device given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaLor.Api.Agent;
using BelsaLor.Api.ThirdParty.GoogleDrive;
using BelsaLor.Api.Was.Model;
using BelsaLor.Enums;
using BelsaLor.Env;
using BelsaLor.Model;
using DropNet;

namespace BelsaLor.Tasks.Browser
{
    public abstract class BrowserWorker
    {
        #region Property

        /// <summary>
        /// Set once by the constructor, and read by subclasses for the AuthKey on every browse.
        /// </summary>
        protected DeviceInfoData Device { get; set; }

        #endregion

        protected BrowserWorker(DeviceInfoData device)
        {
            Device = device;
        }

        public abstract DirectoryInfoData Browsing(string path);

        internal static class BrowserFactory
        {
            /// <summary>
            /// Windows and Mac share the agent browser. Any other kind, such as Android, Iphone or
            /// Imap, throws, so callers must only browse the kinds listed here.
            /// </summary>
            public static BrowserWorker CreateBrowser(DeviceInfoData device)
            {
                switch (device.DeviceKind)
                {
                    case DeviceKind.Windows:
                    case DeviceKind.Mac:
                        return new BrowserAgent(device);
                    case DeviceKind.Dropbox:
                        return new BrowserDropbox(device);
                    case DeviceKind.GoogleDrive:
                        return new BrowserGoogleDrive(device);
                    default:
                        throw new Exception("do not support browser");
                }
            }
        }
    }

    public class BrowserDropbox : BrowserWorker
    {
        public BrowserDropbox(DeviceInfoData device)
            : base(device)
        {
        }

        public override DirectoryInfoData Browsing(string path)
        {
            // Dropbox paths use forward slashes, so backslashes are converted first:
            // "\Photos\Trip" becomes "/Photos/Trip". The second Replace makes a single pass, so
            // "///" collapses only to "//".
            path = path.Replace("\\", "/").Replace("//", "/");

            var directoryInfoData = new DirectoryInfoData();

            // A new client is built on every call from the app key and secret plus the device's
            // own token.
            var client = new DropNetClient(EnvServer.Instance.DropboxKey, EnvServer.Instance.DropboxSecret, Device.AuthKey);

            //실 서버에서 받아옴
            var info = client.GetMetaData(path);

            var items = info.Contents.Select(meta => new DirectoryItemData
            {
                ItemType = meta.Is_Dir ? DirectoryDataType.Directory : DirectoryDataType.File,
                Length = meta.Bytes,
                Extension = meta.Extension.Length > 1 ? meta.Extension.Substring(1, meta.Extension.Length - 1) : meta.Extension,
                Name = meta.Name,
                ModifiedTime = meta.ModifiedDate,
                Path = meta.Path
            }).ToList();

            // Sorting uses DirectoryItemData's own ordering. If the comparison throws, the error
            // goes to the console and the items stay in server order.
            try
            {
                items.Sort();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            directoryInfoData.CurrentPath = info.Path;
            directoryInfoData.Items = items;

            // The root has no parent, which tells callers to stop going up.
            if (info.Path.Equals("/"))
            {
                directoryInfoData.ParentPath = null;
            }
            else
            {
                // The parent is everything before the last slash: "/Photos/Trip" gives "/Photos".
                // For "/Photos" the slash is at index 0, so the parent falls back to "/".
                var idx = info.Path.LastIndexOf("/");
                directoryInfoData.ParentPath = idx > 0 ? info.Path.Substring(0, idx) : "/";
            }

            return directoryInfoData;
        }
    }

    public class BrowserGoogleDrive : BrowserWorker
    {
        public BrowserGoogleDrive(DeviceInfoData device)
            : base(device)
        {

        }

        /// <summary>
        /// The argument here is a Drive file id, not a path. Items store their id in Path, so a
        /// chosen folder is browsed by passing its Path back in.
        /// </summary>
        public override DirectoryInfoData Browsing(string id)
        {
            var directoryInfoData = new DirectoryInfoData();
            var items = new List<DirectoryItemData>();

            // A missing or blank id means the root, written as "/".
            if (string.IsNullOrWhiteSpace(id))
            {
                id = "/";
            }

            //root 경로에서는 상위 폴더가 없음
            if (id.Equals("/"))
            {
                directoryInfoData.ParentPath = null;
            }

            //실 서버에서 받아옴
            var driveApi = new DriveApis();
            var task = driveApi.GetFileList(id, Device.AuthKey);
            // Blocks the calling thread until the list arrives. A failed task comes out of Wait as
            // an AggregateException.
            task.Wait();

            var fileListData = task.Result;

            foreach (var file in fileListData.Files)
            {
                var item = new DirectoryItemData();

                // Any MIME type that contains "folder" counts as a directory. Directories get no
                // Length or Extension.
                if (file.MimeType.Contains("folder"))
                {
                    item.ItemType = DirectoryDataType.Directory;
                    item.Path = file.Id;
                    item.FileID = file.Id;
                }
                else
                {
                    item.ItemType = DirectoryDataType.File;
                    item.Length = Convert.ToInt64(file.FileSize);
                    item.Extension = file.FileExtension;
                    item.Path = file.Id;
                    item.FileID = file.Id;
                }

                // Without a modified date, the item keeps its default ModifiedTime.
                if (file.ModifiedDate != null) item.ModifiedTime = (DateTime)file.ModifiedDate;
                item.Name = file.Title;

                items.Add(item);
            }

            items.Sort();

            // The parent and current values come from the server response, so at the root this
            // replaces the null set above with whatever ParentId holds.
            directoryInfoData.ParentPath = fileListData.ParentId;
            directoryInfoData.CurrentPath = fileListData.CurrentPath;
            directoryInfoData.Items = items;

            return directoryInfoData;
        }
    }

    public class BrowserAgent : BrowserWorker
    {
        public BrowserAgent(DeviceInfoData device) :
            base(device)
        {

        }

        /// <summary>
        /// The agent resolves Windows and Mac folders itself, so this only passes the path on.
        /// </summary>
        public override DirectoryInfoData Browsing(string path)
        {
            var api = new AgentApi(Device);
            return api.GetDirectoryInfo(path);
        }
    }
}
