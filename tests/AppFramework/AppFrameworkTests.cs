/*
 * Tests for the AppFramework library: each fact builds one piece, drives it through its public
 * calls and asserts what comes out, including the failure paths (a duplicate folder, an error
 * status, a throwing request, an aborted worker). Facts that touch disk work under a new folder
 * from TempDir.Create, and the REST fact runs against a LoopbackHttp server that answers
 * in-process. The only state shared across facts is the static SampleEnv.Base. The worker and
 * script-bridge facts wait on events with a five-second limit, so a hang fails the test instead of
 * stalling it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using AppFramework.Api.Request;
using AppFramework.Api.Restful;
using AppFramework.Database.Save;
using AppFramework.Env;
using AppFramework.Notification;
using AppFramework.Task;
using AppFramework.Utils;
using AppFramework.Web;
using RestSharp;
using Xunit;

namespace Tests.AppFramework
{
    [Serializable]
    public class SampleData
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class AppFrameworkTests
    {
        [Fact]
        public void SaveManagersRoundTripXmlJsonAndBinary()
        {
            var dir = TempDir.Create();
            var data = new SampleData { Name = "n1", Count = 3 };
            var managers = new SaveDataManager<SampleData>[]
            {
                new XmlSaveDataManager<SampleData>(dir, "s"),
                new JsonSaveDataManager<SampleData>(dir, "s"),
                new BinarySaveDataManager<SampleData>(dir, "s"),
            };
            foreach (var m in managers)
            {
                m.SaveData(data);
                var back = m.LoadData();
                Assert.Equal("n1", back.Name);
                Assert.Equal(3, back.Count);
            }
            // All three managers are given the same name "s", so three files means each format
            // keeps its own file and none overwrites another.
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }

        private class SampleEnv : EnvConfig
        {
            public static string Base;
            /// <summary>
            /// The override takes no arguments, so the base path comes from a static field, which
            /// the test sets before it builds the environment.
            /// </summary>
            protected override string OnCreateBasePath() => Base;
            protected override void OnInitEnvFolders()
            {
                AddFolder("Common");
                // The second folder is nested under the first, giving Base/Common/Log, the path
                // checked below.
                AddFolder(GetFolder("Common"), "Log");
            }
            /// <summary>
            /// Adds "Common" a second time, so the test can expect the IOException for a duplicate.
            /// </summary>
            public void AddAgain() => AddFolder("Common");
        }

        [Fact]
        public void EnvConfigCreatesItsFolderTreeAndRefusesADuplicate()
        {
            SampleEnv.Base = Path.Combine(TempDir.Create(), "App");
            var env = new SampleEnv();
            var log = env.GetFolder(env.GetFolder("Common"), "Log");
            Assert.True(Directory.Exists(log.FolderPath));
            Assert.Equal(Path.Combine(SampleEnv.Base, "Common", "Log"), log.FolderPath);
            Assert.Throws<IOException>(() => env.AddAgain());
        }

        private class Observer : INotificationObserver
        {
            public List<string> Received = new List<string>();
            /// <summary>
            /// Records both name and payload, so the assert checks which post arrived and what it
            /// carried.
            /// </summary>
            public void OnNotificationReceived(string name, object sender, object userData) => Received.Add(name + ":" + userData);
        }

        [Fact]
        public void NotificationCenterDeliversByNameUntilRemoved()
        {
            var center = new NotificationCenter();
            var o = new Observer();
            center.AddObserver(o, "a");
            center.PostNotification(this, "a", 1);
            center.PostNotification(this, "b", 2);
            center.RemoveObserver(o);
            center.PostNotification(this, "a", 3);
            // "b" has no observer, and once the observer is removed the second "a" no longer
            // reaches it, so only the first post remains.
            Assert.Equal(new[] { "a:1" }, o.Received);
        }

        [Fact]
        public void RestApiReturnsTheBodyAndThrowsOnAnErrorStatus()
        {
            using (var server = new LoopbackHttp(ctx =>
            {
                // Any path other than /ok gets a 500, and the body echoes the custom header and
                // the HTTP method, so the asserts show that the default headers were sent.
                ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/ok" ? 200 : 500;
                return ctx.Request.Headers["X-App"] + " " + ctx.Request.HttpMethod;
            }))
            {
                var api = new RestApi(server.Url, new Dictionary<string, string> { { "X-App", "fw" } });
                Assert.Equal("fw POST", api.CallApi(new RestRequest("ok", Method.POST)).Content);
                // A RestRequest built without a method uses GET, hence "fw GET".
                Assert.Equal("fw GET", api.CallApiAsync(new RestRequest("ok")).Result.Content);
                // The 500 from "fail" is expected to surface as a WebException, not as a response.
                Assert.Throws<WebException>(() => api.CallApi(new RestRequest("fail")));
            }
        }

        [Fact]
        public void XmlGeneratorWritesNestedElementsThatXmlUtilReadsBack()
        {
            // "inner" holds a single pair rather than a list, and "empty" holds null; the reads
            // below expect a nested element and an empty element.
            var xml = new XmlGenerator(new KeyValuePair<string, object>("req", new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("name", "a&b"),
                new KeyValuePair<string, object>("inner", new KeyValuePair<string, object>("count", 7)),
                new KeyValuePair<string, object>("empty", null),
            })).GetQueryXml();
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // The '&' must be escaped on writing and unescaped on reading to come back as "a&b".
            Assert.Equal("a&b", XmlUtil.GetSingleNodeStringData(doc, "/req/name"));
            Assert.Equal(7, XmlUtil.GetSingleNodeIntData(doc, "/req/inner/count"));
            // An element that exists but is empty gives "", not the default "x".
            Assert.Equal("", XmlUtil.GetSingleNodeStringData(doc, "/req/empty", "x"));
            // "a&b" is not a number, so the default -1 is expected.
            Assert.Equal(-1, XmlUtil.GetSingleNodeIntData(doc, "/req/name", -1));
            Assert.Equal("d", XmlUtil.GetSingleNodeStringData(doc, "/req/none", "d"));
        }

        private class Bridge : ScriptForWebview<RequestParam>
        {
            public readonly List<string> Log = new List<string>();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            protected override string OnRequest(RequestParam r)
            {
                if (r.RequestName == "bad") throw new InvalidOperationException("bad");
                return "re:" + r.RequestName;
            }
            /// <summary>
            /// Both callbacks set Done, so the test can wait for either outcome.
            /// </summary>
            protected override void OnResponseCallback(RequestParam d) { Log.Add(d.CallBack + "=" + d.Tag); Done.Set(); }
            protected override void ExceptionHandling(Exception e) { Log.Add("error " + e.Message); Done.Set(); }
        }

        [Fact]
        public void ScriptBridgeAnswersSyncAndAsyncAndReportsErrors()
        {
            var bridge = new Bridge();
            Assert.Equal("re:list", bridge.Request("{\"RequestName\":\"list\"}"));
            bridge.RequestAsync("{\"RequestName\":\"get\",\"CallBack\":\"cb\"}");
            Assert.True(bridge.Done.WaitOne(5000));
            // Reset first, so the next wait sees only the failing request's callback.
            bridge.Done.Reset();
            bridge.RequestAsync("{\"RequestName\":\"bad\"}");
            Assert.True(bridge.Done.WaitOne(5000));
            // The async answer's Tag holds OnRequest's result ("re:get"), and the exception's
            // message reaches ExceptionHandling.
            Assert.Equal(new[] { "cb=re:get", "error bad" }, bridge.Log);
        }

        [Fact]
        public void AbortableWorkerEndsAsCancelledAndLeavesItsThreadOnceDone()
        {
            var worker = new AbortableBackgroundWorker();
            var started = new ManualResetEvent(false);
            var completed = new ManualResetEvent(false);
            RunWorkerCompletedEventArgs result = null;
            // Sleeps far longer than the five-second wait, so completion within it can only come
            // from Abort.
            worker.DoWork += (s, e) => { started.Set(); Thread.Sleep(30000); };
            worker.RunWorkerCompleted += (s, e) => { result = e; completed.Set(); };
            worker.RunWorkerAsync();
            Assert.True(started.WaitOne(5000));
            worker.Abort();
            Assert.True(completed.WaitOne(5000));
            Assert.True(result.Cancelled);

            // once the work is done, its pool thread goes on to other work, here the completion
            var survived = false;
            completed.Reset();
            var done = new AbortableBackgroundWorker();
            // Calls Abort from inside the completion handler; survived becomes true only if the
            // handler keeps running after that call.
            done.RunWorkerCompleted += (s, e) => { done.Abort(); survived = true; completed.Set(); };
            var previous = SynchronizationContext.Current;
            // BackgroundWorker captures the current context when RunWorkerAsync is called, so
            // installing InlineContext around that call makes the completion run on the worker's
            // own pool thread.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            done.RunWorkerAsync();
            // Safe to restore at once, because the context has already been captured.
            SynchronizationContext.SetSynchronizationContext(previous);
            Assert.True(completed.WaitOne(5000));
            Assert.True(survived);
        }

        /// <summary>Runs what is posted at once, on the posting thread.</summary>
        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        [Fact]
        public void HelpersRenameNormalizeAndConvert()
        {
            Assert.Equal("a(1).txt", FileUtil.ReName("a.txt", 1));
            // With no extension, the "(n)" suffix goes at the end of the name.
            Assert.Equal("noext(2)", FileUtil.ReName("noext", 2));
            Assert.Equal("/TMP/A", StringUtil.NormalizePath("/tmp/a/"));
            // LongToDatetime takes milliseconds (1577836800000 is 2020-01-01 UTC), while
            // DateTimeToLong gives seconds (1577836800).
            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), DateUtil.LongToDatetime(1577836800000L).ToUniversalTime());
            Assert.Equal(1577836800d, DateUtil.DateTimeToLong(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            Assert.True(ValidationUtil.IsValidEmail("a.b@mail.example.com"));
            Assert.False(ValidationUtil.IsValidEmail("a..b@mail"));
            Assert.True(ValidationUtil.IsValidPassword("abc_123"));
            Assert.False(ValidationUtil.IsValidPassword("abc 123!"));
            // Runs on a task with a time limit, so a DeleteHtml that stalls on the unclosed "<"
            // followed by 40 letters fails the test instead of hanging it; only the closed tags
            // should be removed.
            var stripped = System.Threading.Tasks.Task.Run(() => StringUtil.DeleteHtml("<p>text</p> <" + new string('a', 40)));
            Assert.True(stripped.Wait(5000));
            Assert.Equal("text <" + new string('a', 40), stripped.Result);

            var folder = Path.Combine(TempDir.Create(), "made");
            Assert.True(FolderUtil.CreateFolderIfNotExist(folder));
            Assert.True(Directory.Exists(folder));

            using (var bitmap = new System.Drawing.Bitmap(40, 40))
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                // With a corner radius of 8, the centre (20,20) is filled red, while the corner
                // pixel (0,0) lies outside the arc and keeps the new bitmap's zero alpha.
                DrawUtil.DrawRoundRect(g, System.Drawing.Pens.Black, 0, 0, 39, 39, 8, System.Drawing.Brushes.Red);
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
                Assert.Equal(0, bitmap.GetPixel(0, 0).A);
            }
        }
    }
}
