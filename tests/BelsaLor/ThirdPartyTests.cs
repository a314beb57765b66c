/*
 * Exercises the program's cloud, note, mail and phone device kinds end to end, each scenario
 * inside BelsaLorHost.Run. Most scenarios build a folder tree in a temp directory, point an
 * environment variable at it, and register a device whose auth key names the token folder in that
 * tree. They then drive the browser, thumbnail and download workers or the service API classes
 * against it. A second device with the auth key "old-token", which gets no folder, checks how each
 * service's expired-token error reaches the caller. The phone scenario instead starts a
 * KmsStandInProcess, registers it with the WAS by a direct post, and checks both the local
 * connection and the push the WAS printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using DropNet.Exceptions;
using Evernote.EDAM.Error;
using Google.Apis.Auth.OAuth2.Responses;
using global::BelsaLor.Api.Agent;
using global::BelsaLor.Api.Agent.Model;
using global::BelsaLor.Api.ThirdParty.Evernote;
using global::BelsaLor.Api.ThirdParty.GoogleDrive;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Api.Was.Model;
using global::BelsaLor.Enums;
using global::BelsaLor.Env;
using global::BelsaLor.Model;
using global::BelsaLor.Tasks.Browser;
using global::BelsaLor.Tasks.Thumbnail;
using global::BelsaLor.Utils;
using global::BelsaLor.Work;
using KMSCC.Network;
using Tests.KMSCC;
using Xunit;

namespace Tests.BelsaLor
{
    /// <summary>Browsing, thumbnails and downloads of the cloud, mail and mobile devices the WAS holds, against their stand-ins.</summary>
    public class ThirdPartyTests
    {
        /// <summary>Signs in and registers a device of that kind with its auth key; returns it as the WAS lists it.</summary>
        private static DeviceInfoData Device(DeviceKind kind, string authKey)
        {
            // Sign-in and the account refresh run before registering, which passes
            // SharedData.Instance.CurrentDeviceKey along with the new device.
            BelsaLorHost.SignIn();
            CommonWork.RefreshAccountInfo();
            // The key is the kind plus six hex digits of a new GUID, e.g. "Dropbox-3f9a1c", so
            // several devices of one kind, as the expired-token checks need, do not collide; it is
            // passed as both the first and the last argument.
            var key = kind + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            WasApi.Instance.DeviceRegist(key, kind.ToString(), kind, SharedData.Instance.CurrentDeviceKey, authKey, key);
            // The profile is looked up by that same key in the WAS device list, so the returned
            // object carries the AuthKey as the WAS stores it.
            return WasApi.Instance.DeviceProfileList()[key];
        }

        /// <summary>A service root holding one token's folder with a document, an image and a subfolder.</summary>
        private static string ServiceRoot(string variable, string token)
        {
            // The root path is published through the named environment variable, and the files go
            // under a folder named after the token that the device later uses as its auth key.
            var root = TempDir.Create();
            Environment.SetEnvironmentVariable(variable, root);
            var folder = Path.Combine(root, token);
            Directory.CreateDirectory(Path.Combine(folder, "Work"));
            File.WriteAllText(Path.Combine(folder, "Work", "plan.txt"), "the plan");
            // A 300×150 PNG gives the thumbnail checks a real image to scale; the Dropbox check
            // expects a 64-pixel-wide result.
            using (var image = new System.Drawing.Bitmap(300, 150))
                image.Save(Path.Combine(folder, "photo.png"), System.Drawing.Imaging.ImageFormat.Png);
            return folder;
        }

        /// <summary>
        /// Dropbox: root and subfolder listings with their parent paths, a thumbnail of the image,
        /// and a 401 for an auth key with no folder.
        /// </summary>
        [Fact]
        public void DropboxBrowseThumbnailAndExpiredToken() => BelsaLorHost.Run(Dropbox);

        private static void Dropbox()
        {
            ServiceRoot("DROPBOX_STANDIN_ROOT", "drop-token");
            var device = Device(DeviceKind.Dropbox, "drop-token");
            var root = BrowserWorker.BrowserFactory.CreateBrowser(device).Browsing("/");
            // The root holds photo.png and the Work folder, sorted so the check does not depend on
            // listing order; a root listing has no parent path.
            Assert.Equal(new[] { "photo.png", "Work" }, root.Items.Select(i => i.Name).OrderBy(n => n));
            Assert.Null(root.ParentPath);
            var work = BrowserWorker.BrowserFactory.CreateBrowser(device).Browsing("/Work");
            Assert.Equal("/", work.ParentPath);
            // Work holds only plan.txt, and its Extension is reported without the dot.
            Assert.Equal("txt", work.Items.Single().Extension);

            // The downloader gets the file's path as Url and returns the local path of the
            // thumbnail it wrote.
            var thumb = ThumbnailDownloadWorker.ThumbnailDownloaderFactory.CreateThumbnailDownloader(device)
                .ExecuteDownload(new SearchResultItemData { Url = "/photo.png" });
            // Backslashes are turned into forward slashes before opening, so a Windows-style
            // returned path still opens here; the 300-pixel source must come back 64 pixels wide.
            using (var image = System.Drawing.Image.FromFile(thumb.Replace('\\', '/')))
                Assert.Equal(64, image.Width);

            // A second device with the auth key "old-token" makes Browsing throw
            // DropboxRestException carrying HTTP 401.
            var expired = Device(DeviceKind.Dropbox, "old-token");
            var e = Assert.Throws<DropboxRestException>(() => BrowserWorker.BrowserFactory.CreateBrowser(expired).Browsing("/"));
            Assert.Equal(HttpStatusCode.Unauthorized, e.StatusCode);
        }

        /// <summary>
        /// Google Drive: browsing by file ID, a download with progress, a thumbnail, and the
        /// expired-token errors from both browsing and downloading.
        /// </summary>
        [Fact]
        public void GoogleDriveBrowseDownloadThumbnailAndExpiredToken() => BelsaLorHost.Run(GoogleDrive);

        private static void GoogleDrive()
        {
            ServiceRoot("GOOGLEDRIVE_STANDIN_ROOT", "drive-token");
            var device = Device(DeviceKind.GoogleDrive, "drive-token");
            var root = BrowserWorker.BrowserFactory.CreateBrowser(device).Browsing("/");
            var work = root.Items.Single(i => i.Name == "Work");
            Assert.Equal(DirectoryDataType.Directory, work.ItemType);
            // Unlike Dropbox, the subfolder is opened by its FileID rather than a path, yet its
            // ParentPath is still "/".
            var workFolder = BrowserWorker.BrowserFactory.CreateBrowser(device).Browsing(work.FileID);
            Assert.Equal("/", workFolder.ParentPath);
            var plan = workFolder.Items.Single();

            var local = TempDir.Create();
            // done keeps the last DownloadBytes the progress event reported; after "the plan" (8
            // bytes) finishes it must be 8.
            long done = 0;
            var drive = new DriveApis();
            drive.DownloadProgress += (s, e) => done = e.DownloadBytes;
            // Wait() blocks on the returned task, so a failure arrives wrapped in
            // AggregateException, which the expired checks below rely on.
            drive.DownloadFileWithFileId(plan.FileID, local, "plan.txt", device.AuthKey).Wait();
            Assert.Equal("the plan", File.ReadAllText(Path.Combine(local, "plan.txt")));
            Assert.Equal(8, done);

            var thumb = ThumbnailDownloadWorker.ThumbnailDownloaderFactory.CreateThumbnailDownloader(device)
                .ExecuteDownload(new SearchResultItemData { Url = "/photo.png" });
            // Only a non-empty thumbnail file is required here, not a particular size.
            Assert.True(new FileInfo(thumb).Length > 0);

            // With "old-token", both Browsing and the download fail with an AggregateException
            // whose inner exception is TokenResponseException, and the failed download leaves no
            // old.txt behind.
            var expired = Device(DeviceKind.GoogleDrive, "old-token");
            var error = Assert.Throws<AggregateException>(() => BrowserWorker.BrowserFactory.CreateBrowser(expired).Browsing("/"));
            Assert.IsType<TokenResponseException>(error.InnerException);
            error = Assert.Throws<AggregateException>(() => drive.DownloadFileWithFileId(plan.FileID, local, "old.txt", expired.AuthKey).Wait());
            Assert.IsType<TokenResponseException>(error.InnerException);
            Assert.False(File.Exists(Path.Combine(local, "old.txt")));
        }

        /// <summary>
        /// Evernote: note content, a resource's file name and bytes, and the note URL are read
        /// through EvernoteApi; an expired token fails already in the constructor.
        /// </summary>
        [Fact]
        public void EvernoteNoteAndResourceAndExpiredToken() => BelsaLorHost.Run(Evernote);

        private static void Evernote()
        {
            var root = TempDir.Create();
            Environment.SetEnvironmentVariable("EVERNOTE_STANDIN_ROOT", root);
            Directory.CreateDirectory(Path.Combine(root, "note-token", "notes"));
            Directory.CreateDirectory(Path.Combine(root, "note-token", "resources", "res-1"));
            File.WriteAllText(Path.Combine(root, "note-token", "notes", "note-1.enml"), "<en-note>Shopping list</en-note>");
            File.WriteAllText(Path.Combine(root, "note-token", "resources", "res-1", "receipt.pdf"), "pdf");
            var device = Device(DeviceKind.Evernote, "note-token");

            var api = new EvernoteApi(device.AuthKey);
            Assert.Equal("<en-note>Shopping list</en-note>", api.GetContent("note-1"));
            Assert.Equal("receipt.pdf", api.GetResourceAttributes("res-1").FileName);
            // DownloadResource returns raw bytes; "pdf" is the file's three ASCII bytes.
            Assert.Equal("pdf", System.Text.Encoding.ASCII.GetString(api.DownloadResource("res-1")));
            // Only the URL prefix is checked.
            Assert.StartsWith("https://www.evernote.com/shard/s1/nl/", api.GetNoteUrl("note-1"));

            // The failure comes from new EvernoteApi("old-token") itself, with error code
            // AUTH_EXPIRED.
            var e = Assert.Throws<EDAMUserException>(() => new EvernoteApi("old-token"));
            Assert.Equal(EDAMErrorCode.AUTH_EXPIRED, e.ErrorCode);
        }

        /// <summary>
        /// IMAP: the stored auth key decrypts back to the account fields, and ImapUtil.CanConnect
        /// accepts the right password and refuses a wrong one.
        /// </summary>
        [Fact]
        public void ImapRegistrationChecksTheAccount() => BelsaLorHost.Run(Imap);

        private static void Imap()
        {
            var root = TempDir.Create();
            Environment.SetEnvironmentVariable("IMAP_STANDIN_ROOT", root);
            // The mailbox is the folder root/<host>/<user>, and its password file holds the
            // account's password.
            var box = Path.Combine(root, "imap.mail.example.com", "me@mail.example.com");
            Directory.CreateDirectory(box);
            File.WriteAllText(Path.Combine(box, "password"), "mailpw");
            // The auth key is five fields joined by "[[0308]]" (host, port 993, user, password and
            // "True"), encrypted with KMSParam.AESEncrypt128.
            var device = Device(DeviceKind.Imap, KMSParam.AESEncrypt128("imap.mail.example.com[[0308]]993[[0308]]me@mail.example.com[[0308]]mailpw[[0308]]True"));

            // Decrypting and splitting with StringSplitOptions.None gives the five fields back in
            // that order; parts[4] parses to the last bool argument.
            var parts = KMSParam.AESDecrypt128(device.AuthKey).Split(new[] { "[[0308]]" }, StringSplitOptions.None);
            Assert.True(ImapUtil.CanConnect(parts[0], int.Parse(parts[1]), parts[2], parts[3], bool.Parse(parts[4])));
            // The same account with the password "wrong" must be refused.
            Assert.False(ImapUtil.CanConnect(parts[0], int.Parse(parts[1]), parts[2], "wrong", true));
        }

        /// <summary>
        /// Phone: after Run returns, the WAS process must have printed the push sent to the phone's
        /// key, showing the download request went through the WAS.
        /// </summary>
        [Fact]
        public void MobileDownloadAsksThePhoneThenFetchesFromIt()
        {
            BelsaLorHost.Run(Mobile);
            Assert.True(BelsaLorHost.Was.StandIn.Printed("push_send " + PhoneKey + " download_request"));
        }

        private const string PhoneKey = "phone-push-1";

        private static void Mobile()
        {
            // The phone is a KMS process keyed "phone-push-1", disposed when the block ends.
            using (var phone = new KmsStandInProcess(key: PhoneKey))
            {
                File.WriteAllText(Path.Combine(phone.Folder, "IMG_0001.txt"), "from the phone");
                BelsaLorHost.SignIn();
                // The phone registers by posting straight to the WAS address kept in the AppDomain
                // data "was", with its HostKey as both device_key and host_key, and its loopback
                // address and port as the local address.
                WasStandInProcess.PostTo((string)AppDomain.CurrentDomain.GetData("was"), "device/register", SharedData.Instance.ApiKey,
                    "device_key", phone.HostKey, "device_name", "phone", "device_kind", "11", "host_key", phone.HostKey,
                    "device_local_ip", "127.0.0.1", "device_local_port", phone.Port.ToString());
                // Both refreshes run after the post, so SharedData.Instance.DeviceInfoDataMap
                // holds the new device under phone.HostKey.
                CommonWork.RefreshAccountInfo();
                CommonWork.RefreshDeviceInfos();
                var device = SharedData.Instance.DeviceInfoDataMap[phone.HostKey];

                // Because device_key was phone.HostKey, this push goes to "phone-push-1", the line
                // the test method checks for.
                WasApi.Instance.PushSend(device.DeviceKey, "download_request");
                var client = AgentHelper.GetAgent(SharedData.Instance.AccountInfoData.Email, SharedData.Instance.RelayServerIp, SharedData.Instance.RelayServerPort, device, true);
                // After GetAgent the connection type must be Local, reached through the registered
                // loopback address and port.
                Assert.Equal(AgentConType.Local, device.ConType);
                var local = TempDir.Create();
                // DownloadOriginal fetches the phone's own path for IMG_0001.txt through that
                // client into a fresh temp folder, where its text must arrive unchanged.
                new AgentApi(device).DownloadOriginal(Path.Combine(phone.Folder, "IMG_0001.txt"), "etc", "pc", device.DeviceKey, local, "IMG_0001.txt", null, device.DeviceKey, client);
                Assert.Equal("from the phone", File.ReadAllText(Path.Combine(local, "IMG_0001.txt")));
            }
        }
    }
}
