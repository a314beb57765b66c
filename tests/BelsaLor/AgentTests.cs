/*
 * Exercises AgentApi search, folder browsing, indexing settings, indexing status and downloads
 * against a KmsStandInProcess acting as the PC agent. Each test body runs inside the client's
 * AppDomain through BelsaLorHost.Run. StartAgent signs in a fresh account and writes a known set
 * of files into the agent's folder. It registers the agent as a device through the WAS endpoint
 * and refreshes SharedData, so the device is found in DeviceInfoDataMap before any AgentApi call.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using global::BelsaLor.Api.Agent;
using global::BelsaLor.Api.Was;
using global::BelsaLor.Api.Was.Model;
using global::BelsaLor.Enums;
using global::BelsaLor.Env;
using global::BelsaLor.Exceptions;
using global::BelsaLor.Work;
using KMSCC;
using Tests.KMSCC;
using Xunit;

namespace Tests.BelsaLor
{
    /// <summary>Search, browsing, indexing settings and downloads through AgentApi, against the KMS stand-in as the agent.</summary>
    public class AgentTests
    {
        /// <summary>Signs in, starts an agent serving a folder of documents, an image and a subfolder, and registers it as this account's PC.</summary>
        private static KmsStandInProcess StartAgent(out DeviceInfoData device, bool throughRelay = false)
        {
            // A new account per agent keeps each test's device list independent of the others.
            BelsaLorHost.SignIn();

            // Each direct agent gets its own 8-hex-character key; in relay mode no process is
            // started here, because the router process created by BelsaLorHost serves the folder.
            var agent = throughRelay ? null : new KmsStandInProcess(key: "agent-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var folder = throughRelay ? (string)AppDomain.CurrentDomain.GetData("routerFolder") : agent.Folder;
            var key = throughRelay ? KmsStandInProcess.Key : agent.HostKey;
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            // Search "alpha" should match four files: report_alpha by name, notes by its text,
            // sub/alpha_plan by name within the subfolder, and old_alpha by name.
            File.WriteAllText(Path.Combine(folder, "report_alpha.txt"), "quarterly numbers");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "the Alpha project starts in May");
            File.WriteAllText(Path.Combine(folder, "sub", "alpha_plan.docx"), "binary");
            File.WriteAllText(Path.Combine(folder, "old_alpha.txt"), "old");
            // Dating old_alpha to 2020 puts it outside the last-seven-days filter and last in
            // "latest" order, which the paging and date checks in Search rely on.
            File.SetLastWriteTime(Path.Combine(folder, "old_alpha.txt"), new DateTime(2020, 1, 1));
            using (var image = new System.Drawing.Bitmap(200, 100))
                image.Save(Path.Combine(folder, "photo.png"), System.Drawing.Imaging.ImageFormat.Png);

            // In relay mode the local IP and port are sent as "0", which the Relay test expects to
            // end up as a relay connection.
            WasStandInProcess.PostTo((string)AppDomain.CurrentDomain.GetData("was"), "device/register", SharedData.Instance.ApiKey,
                "device_key", key, "device_name", "office pc", "device_kind", "1", "host_key", key,
                "host_local_ip", throughRelay ? "0" : "127.0.0.1", "host_local_port", throughRelay ? "0" : agent.Port.ToString());
            CommonWork.RefreshAccountInfo();
            CommonWork.RefreshDeviceInfos();
            // Throws KeyNotFoundException if the refresh did not pick up the registered device; in
            // relay mode the method returns null.
            device = SharedData.Instance.DeviceInfoDataMap[key];
            return agent;
        }

        private static string Folder(DeviceInfoData device) => new AgentApi(device).GetIndexingVolume().Items.Single().Name;

        [Fact]
        public void SearchFindsByNameAndTextWithPagingAndDates() => BelsaLorHost.Run(Search);

        private static void Search()
        {
            using (StartAgent(out var device))
            {
                var api = new AgentApi(device);
                // One result set is expected for the one device; TotalCount 4 is the four alpha
                // files written by StartAgent.
                var all = api.Search("alpha", device, "all", "accuracy", "", "", 100, 0, 10).Single();
                Assert.Equal(4, all.TotalCount);
                Assert.Contains(all.Items, i => i.FileName == "notes.txt" && i.Summary.Contains("<b>Alpha</b>"));
                Assert.Contains(all.Items, i => i.HighLightFileName == "report_<b>alpha</b>.txt" && i.Type == "document");

                var firstPage = api.Search("alpha", device, "all", "latest", "", "", 100, 0, 3).Single();
                // With three per page in "latest" order, page 0 holds the three recent files and
                // page 1 holds only old_alpha, the 2020 file.
                var secondPage = api.Search("alpha", device, "all", "latest", "", "", 100, 1, 3).Single();
                Assert.Equal(3, firstPage.Items.Count);
                Assert.Equal("old_alpha.txt", secondPage.Items.Single().FileName);

                // Document category within the last seven days gives 3: report_alpha, notes and
                // the docx, with old_alpha dropped by its date.
                var recent = api.Search("alpha", device, "document", "latest", DateTime.Now.AddDays(-7).ToString("yyyyMMdd"), DateTime.Now.ToString("yyyyMMdd"), 100, 0, 10).Single();
                Assert.Equal(3, recent.TotalCount);
                Assert.DoesNotContain(recent.Items, i => i.FileName == "old_alpha.txt");
                Assert.Equal("photo.png", api.Search("photo", device, "image", "latest", "", "", 100, 0, 10).Single().Items.Single().FileName);
            }
        }

        [Fact]
        public void SearchAndBrowseThroughTheRelay() => BelsaLorHost.Run(Relay);

        private static void Relay()
        {
            // No using here: StartAgent returns null in relay mode, and the router process lives
            // for the whole run.
            StartAgent(out var device, throughRelay: true);
            var api = new AgentApi(device);
            Assert.Contains(api.Search("alpha", device, "all", "accuracy", "", "", 100, 0, 10).Single().Items, i => i.FileName == "notes.txt");
            // The host entry records that the agent was reached through the relay, since it
            // registered no local address.
            Assert.Equal(AgentConType.Relay, SharedData.Instance.HostInfoDataMap[device.HostKey].ConType);
        }

        [Fact]
        public void DirectoryInfoListsASubfolder() => BelsaLorHost.Run(DirectoryInfo);

        private static void DirectoryInfo()
        {
            using (var agent = StartAgent(out var device))
            {
                var sub = new AgentApi(device).GetDirectoryInfo(Path.Combine(agent.Folder, "sub"));
                Assert.Equal(agent.Folder, sub.ParentPath);
                Assert.Equal("alpha_plan.docx", sub.Items.Single().Name);
                // The extension is reported without its dot.
                Assert.Equal("docx", sub.Items.Single().Extension);
            }
        }

        [Fact]
        public void IndexingSettingsAreSetAndReadBack() => BelsaLorHost.Run(IndexingSettings);

        private static void IndexingSettings()
        {
            using (var agent = StartAgent(out var device))
            {
                var api = new AgentApi(device);
                // By default the agent indexes only its own folder.
                Assert.Equal(new[] { agent.Folder }, api.GetIndexingFolderList());
                api.SetIndexingFolderList(new[] { Path.Combine(agent.Folder, "sub") }.ToList());
                Assert.Equal(new[] { Path.Combine(agent.Folder, "sub") }, api.GetIndexingFolderList());

                api.SetIndexingFormat(new global::BelsaLor.Api.Agent.Model.IndexingTargetData { Document = true, Image = true, EtcExtensionList = new[] { "log" }.ToList() });
                var format = api.GetIndexingFormat();
                // Document and Image turn into the upper-case category names, in that order, and
                // EtcExtensionList comes back as AddExtensions.
                Assert.Equal("DOCUMENT,IMAGE", string.Join(",", format.Indexing.Category));
                Assert.Equal(new[] { "log" }, format.Indexing.AddExtensions);
                Assert.Equal(6, format.CategoryInfo.Count);

                api.SetIndexingMethod(IndexingMethodType.PowerConn, IndexingTimeType.EveningDawn);
                var method = api.GetIndexingMethod();
                Assert.Equal(IndexingMethodType.PowerConn, method.IndexingMethod);
                Assert.Equal(IndexingTimeType.EveningDawn, method.IndexingTime);
            }
        }

        [Fact]
        public void IndexingStatusAndAFreshIndexing() => BelsaLorHost.Run(IndexingStatus);

        private static void IndexingStatus()
        {
            using (StartAgent(out var device))
            {
                var api = new AgentApi(device);
                var before = api.GetIndexingStatus().Single();
                // Five entries, matching the five files StartAgent writes.
                Assert.Equal(5, before.EntryCount);
                Assert.Equal(global::BelsaLor.Enums.IndexingStatus.Done, before.Status);
                // Waits just over a second so the fresh indexing's LastIndexingTime can be later
                // than the first, even if times are kept to whole seconds.
                Thread.Sleep(1100);
                api.SetInitializeIndexing();
                Assert.True(api.GetIndexingStatus().Single().LastIndexingTime > before.LastIndexingTime);
            }
        }

        [Fact]
        public void DownloadsAFileAndAThumbnailAndCancels() => BelsaLorHost.Run(Download);

        private static void Download()
        {
            using (var agent = StartAgent(out var device))
            {
                var local = TempDir.Create();
                var api = new AgentApi(device);
                long done = 0;
                // The progress callback's second argument is the byte count so far; the last value
                // is 31, the length of "the Alpha project starts in May".
                api.DownloadOriginal(Path.Combine(agent.Folder, "notes.txt"), "document", "pc", device.DeviceKey, local, "notes.txt", (t, c) => done = c);
                Assert.Equal("the Alpha project starts in May", File.ReadAllText(Path.Combine(local, "notes.txt")));
                Assert.Equal(31, done);

                // The 200 by 100 image asked for at 63 by 63 keeps its 2:1 ratio: 63 wide and 63 /
                // 2 = 31.5, truncated to 31 high.
                api.DownloadThumbnail(Path.Combine(agent.Folder, "photo.png"), 63, 63, 0, local, "thumb.png", null);
                using (var thumb = System.Drawing.Image.FromFile(Path.Combine(local, "thumb.png")))
                {
                    Assert.Equal(63, thumb.Width);
                    Assert.Equal(31, thumb.Height);
                }

                // 200000 bytes, so that the download reports progress and the cancel can land
                // while the transfer is still running.
                File.WriteAllBytes(Path.Combine(agent.Folder, "big.bin"), new byte[200000]);
                var cancel = new Thread(api.DownloadCancel);
                var e = Assert.Throws<KMSException>(() => api.DownloadOriginal(Path.Combine(agent.Folder, "big.bin"), "etc", "pc", device.DeviceKey, local, "big.bin",
                    (t, c) => { if (cancel.ThreadState == ThreadState.Unstarted) { cancel.Start(); cancel.Join(); } }));
                Assert.Equal(KMSException.ERR_DOWNLOADCANCEL, e.ErrorCode);
            }
        }

        [Fact]
        public void AnAgentErrorIsShownWithItsText() => BelsaLorHost.Run(AgentError);

        private static void AgentError()
        {
            using (var agent = StartAgent(out var device))
            {
                var e = Assert.Throws<KMSException>(() => new AgentApi(device).GetDirectoryInfo(Path.Combine(agent.Folder, "missing")));
                Assert.Equal(KMSException.ERR_NOTFOUNDDIRECTORY, e.ErrorCode);
                // Pins the exact wording from both GetErrorMessage overloads: one given the
                // exception, one given a bare error code.
                Assert.Equal("The search agent answered with an error (4029).", AgentApiExceptionHandler.GetErrorMessage(e));
                Assert.Equal("The search agent does not know that request (error 4010).", AgentApiExceptionHandler.GetErrorMessage(KMSException.ERR_WRONGTRANSACTIONNAME));
            }
        }
    }
}
