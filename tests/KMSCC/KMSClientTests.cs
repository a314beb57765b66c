/*
 * Tests KMSClient against a KmsStandInProcess. It covers pings, transactions sent directly and
 * with a user and key, error codes, download with progress and cancellation, upload, the router
 * and relay queries, kill, the notify callback, the signed-long wire format and the AES helper.
 * xUnit builds a new class instance per test, so each test gets its own process in _agent, ended
 * by Dispose. The constructor taking a user and key is the path the test names call the relay, and
 * its answers must match the direct ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using KMSCC;
using KMSCC.Network;
using Xunit;

namespace Tests.KMSCC
{
    public class KMSClientTests : IDisposable
    {
        private readonly KmsStandInProcess _agent = new KmsStandInProcess();

        public void Dispose() => _agent.Dispose();

        /// <summary>
        /// {0} takes the folder path, and hostdevicekey matches KmsStandInProcess.Key.
        /// </summary>
        private const string DirRequest = "<?xml version=\"1.0\" encoding=\"utf-8\"?><kms_request><hostdevicekey>host-key-1</hostdevicekey><kms_getdirectoryinfo><directorypath>{0}</directorypath></kms_getdirectoryinfo></kms_request>";

        /// <summary>
        /// Builds a kms_download_original request for a path, always starting at offset 0.
        /// </summary>
        private static string DownloadRequest(string path) => $"<kms_request><kms_download_original><filepath>{path}</filepath><offset>0</offset></kms_download_original></kms_request>";

        [Fact]
        public void PingAnswersTrueOnlyWhereTheAgentAnswers()
        {
            // Ping needs only an answering listener; PingEx must also match the process's key, and
            // with a user that user too; a free port or the host "0" gives false rather than an
            // exception.
            Assert.True(KMSClient.Ping("127.0.0.1", _agent.Port, 2000));
            Assert.True(KMSClient.PingEx("127.0.0.1", _agent.Port, KmsStandInProcess.Key, 2000));
            Assert.False(KMSClient.PingEx("127.0.0.1", _agent.Port, "other-key", 2000));
            Assert.True(KMSClient.PingEx("127.0.0.1", _agent.Port, KmsStandInProcess.User, KmsStandInProcess.Key, 2000));
            Assert.False(KMSClient.PingEx("127.0.0.1", _agent.Port, "other@mail.example.com", KmsStandInProcess.Key, 2000));
            Assert.False(KMSClient.Ping("127.0.0.1", TempDir.FreePort(), 2000));
            Assert.False(KMSClient.Ping("0", _agent.Port, 2000));
        }

        [Fact]
        public void CallTransactionAnswersDirectAndThroughTheRelay()
        {
            File.WriteAllText(Path.Combine(_agent.Folder, "report.txt"), "r");
            // The same request sent direct and with User and Key must produce identical XML that
            // lists report.txt.
            var request = string.Format(DirRequest, _agent.Folder);
            var direct = new KMSClient("127.0.0.1", _agent.Port).CallTransaction("kms_getdirectoryinfo", request);
            var relayed = new KMSClient("127.0.0.1", _agent.Port, KmsStandInProcess.User, KmsStandInProcess.Key).CallTransaction("kms_getdirectoryinfo", request);
            Assert.Contains("<name>report.txt</name>", direct);
            Assert.Equal(direct, relayed);
        }

        [Fact]
        public void AnErrorReplySurfacesAsKMSExceptionWithItsCode()
        {
            // An unknown transaction name, a wrong key given with the user, and a port with
            // nothing listening each raise KMSException; the last must carry code 4001.
            var e = Assert.Throws<KMSException>(() => new KMSClient("127.0.0.1", _agent.Port).CallTransaction("kms_nosuch", "<kms_request/>"));
            Assert.Equal(KMSException.ERR_WRONGTRANSACTIONNAME, e.ErrorCode);
            var relay = Assert.Throws<KMSException>(() => new KMSClient("127.0.0.1", _agent.Port, KmsStandInProcess.User, "wrong").CallTransaction("kms_getdirectoryinfo", "<kms_request/>"));
            Assert.Equal(KMSException.ERR_REQUESTBYWRONGUSER, relay.ErrorCode);
            Assert.Equal(4001, Assert.Throws<KMSException>(() => new KMSClient("127.0.0.1", TempDir.FreePort()).CallTransaction("x", "y")).ErrorCode);
        }

        [Fact]
        public void DownloadFileSavesTheFileWithProgressToItsSize()
        {
            // The bytes cycle 0 to 255 (byte 256 is 0 again), so a chunk written at the wrong
            // offset would change the content.
            var content = Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(_agent.Folder, "big.bin"), content);
            var local = TempDir.Create();
            long total = 0, last = 0;
            // The callback gets (total, current); after the last call both equal the file size,
            // the return value is the full saved path, and only copy.bin is left in the folder.
            var path = new KMSClient("127.0.0.1", _agent.Port).DownloadFile("kms_download_original",
                DownloadRequest(Path.Combine(_agent.Folder, "big.bin")), local, "copy.bin", (t, c) => { total = t; last = c; });
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(local, "copy.bin")));
            Assert.Equal(Path.Combine(local, "copy.bin"), path);
            Assert.Equal(100000, total);
            Assert.Equal(100000, last);
            Assert.Single(Directory.GetFiles(local));
        }

        [Fact]
        public void DownloadStopFromAnotherThreadCancelsWith2005()
        {
            File.WriteAllBytes(Path.Combine(_agent.Folder, "big.bin"), new byte[100000]);
            var local = TempDir.Create();
            var client = new KMSClient("127.0.0.1", _agent.Port);
            // DownloadStop runs on its own thread, started and joined in the first progress
            // callback, so the stop is in place while the download loop is still running.
            var stopper = new Thread(client.DownloadStop);
            var e = Assert.Throws<KMSException>(() => client.DownloadFile("kms_download_original",
                DownloadRequest(Path.Combine(_agent.Folder, "big.bin")), local, "copy.bin", (t, c) =>
                {
                    if (stopper.ThreadState == ThreadState.Unstarted) { stopper.Start(); stopper.Join(); }
                }));
            // Cancelling raises ERR_DOWNLOADCANCEL and leaves no file, partial or whole, in the
            // target folder.
            Assert.Equal(KMSException.ERR_DOWNLOADCANCEL, e.ErrorCode);
            Assert.Empty(Directory.GetFiles(local));
        }

        [Fact]
        public void UploadFilePutsTheFileInTheAgentFolder()
        {
            var local = TempDir.Create();
            File.WriteAllText(Path.Combine(local, "up.txt"), "uploaded");
            // The answer must be the uploaded file's path inside the agent folder.
            var answer = new KMSClient("127.0.0.1", _agent.Port).UploadFile("kms_upload", "<kms_request/>", local, "up.txt", null);
            Assert.Equal("uploaded", File.ReadAllText(Path.Combine(_agent.Folder, "up.txt")));
            Assert.Equal(Path.Combine(_agent.Folder, "up.txt"), answer);
        }

        [Fact]
        public void RouterAndRelayAnswerFromTheirOptions()
        {
            string ip = null, hostKey = null;
            int port = 0;
            KMSClient.GetRelayServerInfo("127.0.0.1", _agent.Port, "dev-1", ref ip, ref port);
            Assert.Equal("127.0.0.1", ip);
            Assert.Equal(_agent.Port, port);
            // CheckSystem must answer "3" for these arguments; the process was started with
            // --min-version 3.
            Assert.Equal("3", KMSClient.CheckSystem("127.0.0.1", _agent.Port, "dev-1", "win", "10", 2, ""));
            // GetHostkeyforIndexing fills hostKey with the process key for the configured user,
            // and GetListHostInfo's text must contain that key.
            KMSClient.GetHostkeyforIndexing("127.0.0.1", _agent.Port, KmsStandInProcess.User, "dev-1", ref hostKey);
            Assert.Equal(KmsStandInProcess.Key, hostKey);
            Assert.Contains(KmsStandInProcess.Key, KMSClient.GetListHostInfo("127.0.0.1", _agent.Port, KmsStandInProcess.User));
        }

        [Fact]
        public void KillTransactionEndsTheAgentDirectAndThroughTheRelay()
        {
            // After KillTransaction the process must exit within 5 seconds; a second process
            // checks the same through the user-and-key constructor.
            new KMSClient("127.0.0.1", _agent.Port).KillTransaction();
            Assert.True(_agent.Process.WaitForExit(5000));
            using (var relay = new KmsStandInProcess())
            {
                new KMSClient("127.0.0.1", relay.Port, KmsStandInProcess.User, KmsStandInProcess.Key).KillTransaction();
                Assert.True(relay.Process.WaitForExit(5000));
            }
        }

        [Fact]
        public void LongsKeepTheirSignOnTheWire()
        {
            // Port 0 lets the listener take any free loopback port, read back from LocalEndpoint
            // for the client.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port))
            using (var server = listener.AcceptTcpClient())
            {
                // The sending and receiving KMSComm are built with false and true; -1 must come
                // back as -1, not as a large positive value.
                new KMSComm(client.Client, false).SendLong(-1);
                Assert.Equal(-1, new KMSComm(server.Client, true).RecvLong());
            }
            listener.Stop();
        }

        [Fact]
        public void APushedNoticeReachesTheNotifyCallback()
        {
            string received = null;
            var got = new ManualResetEvent(false);
            // The callback is static state, so StopNotifyCallback runs in finally to keep it from
            // reaching other tests.
            KMSClient.SetNotifyCallback(m => { received = m; got.Set(); });
            try
            {
                // Notify runs the executable with --notify 50021; it must exit 0, and the message
                // must arrive unchanged within 5 seconds.
                Assert.Equal(0, KmsStandInProcess.Notify(50021, "{'NotiType':'indexing'}"));
                Assert.True(got.WaitOne(5000));
                Assert.Equal("{'NotiType':'indexing'}", received);
            }
            finally
            {
                KMSClient.StopNotifyCallback();
            }
        }

        [Fact]
        public void AesRoundTrips()
        {
            // The plain text holds a non-ASCII character, so the round trip covers more than
            // ASCII.
            var secret = "imap.mail.example.com[[0308]]993[[0308]]user[[0308]]pässword";
            var cipher = KMSParam.AESEncrypt128(secret);
            Assert.NotEqual(secret, cipher);
            Assert.Equal(secret, KMSParam.AESDecrypt128(cipher));
        }
    }
}
