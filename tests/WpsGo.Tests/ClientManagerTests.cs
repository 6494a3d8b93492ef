/*
 * Runs the app's pen jobs end to end: ClientManager's static request methods and events against a
 * PenStandIn process. The constructor seeds the pen with files before any test runs: an excerpt, a
 * recording with its text, and a words.json vocabulary. Each test starts the pen with serial
 * PEN-42 and connects over loopback. It then sends requests and awaits the matching event through
 * Next, which subscribes before sending and unsubscribes afterwards. Because ClientManager is
 * static and shared, the class sits in xUnit's "Pen" collection, and Dispose stops the client and
 * then the pen after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WpsCommon;
using WpsGo.Translate;
using Xunit;

namespace WpsGo.Tests
{
    /// <summary>
    /// The app's pen jobs through ClientManager, as the windows call it, against the pen stand-in.
    /// </summary>
    [Collection("Pen")]
    public class ClientManagerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every awaited reply, so a lost reply fails the test after 10 s instead
        /// of hanging it.
        /// </summary>
        private const int WAIT_MS = 10000;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own pen process and
        /// folder.
        /// </summary>
        private readonly PenStandIn pen = new PenStandIn();

        public ClientManagerTests()
        {
            pen.AddFile("excerpts/fox.txt", Encoding.UTF8.GetBytes("The quick brown fox."));
            // 50000 bytes whose values run 0..255 over and over, so the later byte-for-byte
            // comparison catches a dropped, repeated or shifted chunk of the download.
            pen.AddFile("recordings/memo.wav", Enumerable.Range(0, 50000).Select(i => (byte)i).ToArray());
            // The recording's text. It makes the records list report HasTextContnet as 1, and it
            // comes back as RecordData.Content when memo.wav is downloaded.
            pen.AddFile("recordings/memo.txt", Encoding.UTF8.GetBytes("memo text"));
            // Two entries. w1's translation is itself a JSON string (escaped twice here) and must
            // come back unescaped once. w2 carries isSentence, so the import turns it into a
            // Sentence bookmark rather than a Vocabulary one.
            pen.AddFile("words.json", Encoding.UTF8.GetBytes("[{\"id\":\"w1\",\"word\":\"apple\",\"translation\":\"{\\\"def\\\":[]}\",\"word_language\":\"en\",\"translation_language\":\"zh-TW\"}," +
                "{\"id\":\"w2\",\"word\":\"good morning\",\"translation\":\"早安\",\"word_language\":\"en\",\"translation_language\":\"zh-TW\",\"isSentence\":true}]"));
        }

        public void Dispose()
        {
            // ClientManager is static state shared by every test; stopping it here keeps one
            // test's connection from carrying into the next.
            ClientManager.Stop();
            pen.Dispose();
        }

        private async Task ConnectAsync()
        {
            // The serial given on the command line is what the device-info test later expects as
            // LastSN and LastDeviceId.
            pen.Start("--sn PEN-42");
            Assert.True(await ClientManager.ConnectAsync("127.0.0.1", 3000));
        }

        /// <summary>
        /// Subscribes to one ClientManager event and gives the first args it raises.
        /// </summary>
        private static async Task<T> Next<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Func<bool> send) where T : EventArgs
        {
            // TrySetResult ignores raises after the first, so a second raise of the same event
            // cannot throw inside ClientManager's handler call.
            var done = new TaskCompletionSource<T>();
            EventHandler<T> handler = (s, e) => done.TrySetResult(e);
            // Subscribing before sending means a reply that arrives before the await is still
            // caught.
            subscribe(handler);
            try
            {
                // The send methods return false when the request did not go out; asserting this
                // fails at once instead of waiting out WAIT_MS.
                Assert.True(send());
                // WhenAny returns whichever task ends first; if the delay wins, Assert.Same fails,
                // which is how a timeout shows.
                Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(WAIT_MS)));
                // The task has already completed here, so Result does not block.
                return done.Task.Result;
            }
            finally
            {
                // The events are static, so a handler left subscribed would keep firing in later
                // tests.
                unsubscribe(handler);
            }
        }

        [Fact]
        public async Task Connect_ReadsTheDevice_AndSetsTheScanLanguage()
        {
            await ConnectAsync();
            Assert.True(ClientManager.IsConnected);

            DeviceInfoArgs info = await Next<DeviceInfoArgs>(h => ClientManager.DeviceInfoRespond += h, h => ClientManager.DeviceInfoRespond -= h, ClientManager.RequestDeviceInfo);
            Assert.Equal(RepType.SUCCEED, info.Reply);
            Assert.Equal("PEN-42", ClientManager.LastSN);
            Assert.Equal("V2.0.30", ClientManager.LastFwVersion);
            Assert.False(string.IsNullOrEmpty(ClientManager.LastModel));
            // Reading the device info also stores the serial in the app settings.
            Assert.Equal("PEN-42", Properties.Settings.Default.LastDeviceId);

            // This firmware scans vertically, so the vertical id goes out.
            int id = Languages.LanguageCodeToOcrId("ja", true);
            // 918 is the vertical Japanese scan id; LanguagesTests maps it back to "ja", while the
            // horizontal id is 18.
            Assert.Equal(918, id);
            RespondArgs set = await Next<RespondArgs>(h => ClientManager.LanguageSet += h, h => ClientManager.LanguageSet -= h,
                () => ClientManager.RequestSetLanguage(new SetLanguageRequest { LanguageId = id }));
            Assert.Equal(RepType.SUCCEED, set.Reply);
            // Checks that the pen printed the id, proving it reached the device rather than only
            // that a reply came back.
            Assert.True(pen.WaitForOutput("Language set to 918"));
        }

        [Fact]
        public async Task ListsAndDownloads_EachTypeIntoItsOwnObject()
        {
            await ConnectAsync();

            // Each list request raises its own ListFileRespond, so Next subscribes anew for every
            // call.
            ListArgs excerpts = await Next<ListArgs>(h => ClientManager.ListFileRespond += h, h => ClientManager.ListFileRespond -= h, () => ClientManager.RequestAll(ResoueceType.Excerpt));
            Assert.Equal("fox.txt", Assert.Single(excerpts.Resources).Id);
            ListArgs records = await Next<ListArgs>(h => ClientManager.ListFileRespond += h, h => ClientManager.ListFileRespond -= h, () => ClientManager.RequestAll(ResoueceType.Record));
            Assert.Equal(1, Assert.Single(records.Resources).HasTextContnet);
            // A cutoff one day ahead matches nothing, yet the list event still arrives, carrying
            // an empty list.
            ListArgs none = await Next<ListArgs>(h => ClientManager.ListFileRespond += h, h => ClientManager.ListFileRespond -= h,
                () => ClientManager.RequestAfter(ResoueceType.Excerpt, DateTime.Now.AddDays(1)));
            Assert.Empty(none.Resources);

            // One download request mixing three types. The reply keeps the request order, and each
            // item comes back as its own data class.
            var request = new List<GetResourceDataRequest>
            {
                new GetResourceDataRequest { Type = ResoueceType.Excerpt, Id = "fox.txt" },
                new GetResourceDataRequest { Type = ResoueceType.Record, Id = "memo.wav" },
                new GetResourceDataRequest { Type = ResoueceType.Vocabulary, Id = "w1" },
            };
            DataArgs data = await Next<DataArgs>(h => ClientManager.FileDataRespond += h, h => ClientManager.FileDataRespond -= h, () => ClientManager.RequestDownload(request));
            Assert.Equal("The quick brown fox.", Assert.IsType<ExcerptData>(data.Resources[0]).Content);
            Assert.Equal("memo text", Assert.IsType<RecordData>(data.Resources[1]).Content);
            Assert.Equal("apple", Assert.IsType<WordData>(data.Resources[2]).Word);
        }

        [Fact]
        public async Task DownloadsARecording_WithProgress_ThenDeletesIt()
        {
            await ConnectAsync();
            var progress = new List<int>();
            // Progress is added under a lock because the events may be raised off the test's
            // thread.
            EventHandler<WpsClient.ProgressArgs> onProgress = (s, e) => { lock (progress) progress.Add(e.Percentage); };
            ClientManager.RecordProgressChanged += onProgress;
            RecordingArgs audio = await Next<RecordingArgs>(h => ClientManager.RecordRespond += h, h => ClientManager.RecordRespond -= h,
                () => ClientManager.RequestRecording(new GetRecordRequest { Id = "memo.wav" }));
            // Removed as soon as the recording arrives, so the list holds only this download's
            // progress.
            ClientManager.RecordProgressChanged -= onProgress;
            Assert.Equal(RepType.SUCCEED, audio.Reply);
            // Compared with the bytes on the pen's disk, so any loss or reordering during the
            // transfer shows.
            Assert.Equal(File.ReadAllBytes(Path.Combine(pen.Folder, "recordings", "memo.wav")), audio.Data);
            Assert.Equal(100, progress.Last());

            // Deletes the recording, then lists again to confirm it is gone from the device.
            RespondArgs deleted = await Next<RespondArgs>(h => ClientManager.DeleteRespond += h, h => ClientManager.DeleteRespond -= h,
                () => ClientManager.RequestDelete(new List<DeleteResoueceRequest> { new DeleteResoueceRequest { Id = "memo.wav" } }));
            Assert.Equal(RepType.SUCCEED, deleted.Reply);
            ListArgs records = await Next<ListArgs>(h => ClientManager.ListFileRespond += h, h => ClientManager.ListFileRespond -= h, () => ClientManager.RequestAll(ResoueceType.Record));
            Assert.Empty(records.Resources);
        }

        [Fact]
        public async Task Notices_ArriveAsScannedTextWithItsLanguage_AndAsButtons()
        {
            await ConnectAsync();

            // WriteLine injects a notice from the pen; the lambda returns true because writing has
            // no result to check.
            ScanArgs latin = await Next<ScanArgs>(h => ClientManager.TextScanned += h, h => ClientManager.TextScanned -= h, () => { pen.WriteLine("scan 3 hello"); return true; });
            // The scan id picks the language: 3 gives "en", 15 gives "fr", 902 gives "zh-TW". The
            // Latin texts come back with a trailing space and the Chinese one without.
            Assert.Equal("hello ", latin.Text);
            Assert.Equal("en", latin.Language);
            ScanArgs sentence = await Next<ScanArgs>(h => ClientManager.TextScanned += h, h => ClientManager.TextScanned -= h, () => { pen.WriteLine("scan 15 fin."); return true; });
            Assert.Equal("fin. ", sentence.Text);
            Assert.Equal("fr", sentence.Language);
            ScanArgs chinese = await Next<ScanArgs>(h => ClientManager.TextScanned += h, h => ClientManager.TextScanned -= h, () => { pen.WriteLine("scan 902 你好"); return true; });
            Assert.Equal("你好", chinese.Text);
            Assert.Equal("zh-TW", chinese.Language);

            ButtonArgs button = await Next<ButtonArgs>(h => ClientManager.ButtonPressed += h, h => ClientManager.ButtonPressed -= h, () => { pen.WriteLine("button A"); return true; });
            Assert.Equal(WpsButton.A, button.Button);
        }

        [Fact]
        public async Task PenVocabulary_IsKeptOnceAsPenBookmarks()
        {
            await ConnectAsync();
            // The bookmark file is placed in the pen's folder, so each test gets a fresh one.
            string file = Path.Combine(pen.Folder, "bookmarks.json");
            var manager = new Bookmark.BookmarkManager(file);

            // Import reports how many bookmarks it added: 2, one for each words.json entry.
            Assert.Equal(2, await Import(manager));
            var apple = manager.GetAll().Single(b => b.Text == "apple");
            Assert.Equal(Bookmark.Source.Pen, apple.BookmarkSource);
            Assert.Equal(Bookmark.BookmarkType.Vocabulary, apple.BookmarkType);
            Assert.Equal("{\"def\":[]}", apple.Translation);
            Assert.Equal(("en", "zh-TW"), (apple.SourceLanguage, apple.TargetLanguage));
            Assert.Equal(Bookmark.BookmarkType.Sentence, manager.GetAll().Single(b => b.Text == "good morning").BookmarkType);

            // A new manager over the same file reloads the earlier bookmarks, so importing again
            // adds 0 instead of duplicating them.
            Assert.Equal(0, await Import(new Bookmark.BookmarkManager(file)));
            // Both imports land in one category that still holds exactly 2 bookmarks.
            Assert.Equal(2, Assert.Single(new Bookmark.BookmarkManager(file).Categories).Bookmarks.Count);
        }

        private static async Task<int> Import(Bookmark.BookmarkManager manager)
        {
            var added = new TaskCompletionSource<int>();
            // Import returns whether it started and reports the added count later through the
            // callback, so the wait is bounded by WAIT_MS.
            Assert.True(Bookmark.PenVocabulary.Import(manager, n => added.TrySetResult(n)));
            Assert.Same(added.Task, await Task.WhenAny(added.Task, Task.Delay(WAIT_MS)));
            return added.Task.Result;
        }

        [Fact]
        public async Task PenGoingAway_RaisesDisconnected_AfterTheRetryFails()
        {
            await ConnectAsync();
            var disconnected = new TaskCompletionSource<bool>();
            EventHandler onDisconnected = (s, e) => disconnected.TrySetResult(true);
            ClientManager.Disconnected += onDisconnected;
            try
            {
                // Stopping the pen drops the connection. Disconnected is expected only after
                // ClientManager's retry also fails, and IsConnected must then read false.
                pen.Stop();
                Assert.Same(disconnected.Task, await Task.WhenAny(disconnected.Task, Task.Delay(WAIT_MS)));
                Assert.False(ClientManager.IsConnected);
            }
            finally
            {
                ClientManager.Disconnected -= onDisconnected;
            }
        }
    }
}
