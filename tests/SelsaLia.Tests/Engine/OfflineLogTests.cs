using System.IO;
using System.Linq;
using ApplicationControl.Core;
using Configuration.Core;
using Interop.AnyModalCaptureCLR;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    [Collection("settings")]
    public class OfflineLogTests
    {
        [Fact]
        public void EventsLoggedWithoutRecognizerAreKeptEncryptedAndReplayedOnce()
        {
            string file = Path.Combine(FileSystem.ShareableDataDirectory, "offlineRAL.orl");
            // Starting with no file means the line count covers only this test's two entries.
            File.Delete(file);

            OfflineResultAnnotationLog.Singleton.AddLog(5, "DD.Event", "{\"reason\":\"offline\"}");
            OfflineResultAnnotationLog.Singleton.AddEventLog("DD.Other", "second");

            string stored = File.ReadAllText(file);
            // One stored line per entry. The payload text must not appear as written.
            Assert.Equal(2, stored.Trim().Split('\n').Length);
            Assert.DoesNotContain("offline", stored);

            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            OfflineResultAnnotationLog.Singleton.CommitLogToRAL(recognizer);

            var logged = engine.Calls.Where(c => c.Name == nameof(IAsyncRecognizer.addResultAnnotationLog)).Select(c => c.Args).ToList();
            Assert.Equal(new object[] { 5, "DD.Event", "{\"reason\":\"offline\"}" }, logged[0]);
            Assert.Equal("DD.Other", logged[1][1]);
            // The entry added without an id is given one above StartRalEventId.
            Assert.True((int)logged[1][0] > OfflineResultAnnotationLog.StartRalEventId);
            // Committing removes the file, so the entries are replayed once.
            Assert.False(File.Exists(file));
        }
    }
}
