using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using Configuration.Core;
using Interop.AnyModalCaptureCLR;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    /// <summary>Records the annotation-log calls a recognizer receives.</summary>
    public class RecordingRecognizer : DispatchProxy
    {
        public readonly List<object[]> Logged = new List<object[]>();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == nameof(IAsyncRecognizer.addResultAnnotationLog))
            {
                Logged.Add(args);
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? System.Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    [Collection("settings")]
    public class OfflineLogTests
    {
        [Fact]
        public void EventsLoggedWithoutRecognizerAreKeptEncryptedAndReplayedOnce()
        {
            string file = Path.Combine(FileSystem.ShareableDataDirectory, "offlineRAL.orl");
            File.Delete(file);

            OfflineResultAnnotationLog.Singleton.AddLog(5, "DD.Event", "{\"reason\":\"offline\"}");
            OfflineResultAnnotationLog.Singleton.AddEventLog("DD.Other", "second");

            string stored = File.ReadAllText(file);
            Assert.Equal(2, stored.Trim().Split('\n').Length);
            Assert.DoesNotContain("offline", stored);

            var recognizer = DispatchProxy.Create<IAsyncRecognizer, RecordingRecognizer>();
            OfflineResultAnnotationLog.Singleton.CommitLogToRAL(recognizer);

            var logged = ((RecordingRecognizer)(object)recognizer).Logged;
            Assert.Equal(new object[] { 5, "DD.Event", "{\"reason\":\"offline\"}" }, logged[0]);
            Assert.Equal("DD.Other", logged[1][1]);
            Assert.True((int)logged[1][0] > OfflineResultAnnotationLog.StartRalEventId);
            Assert.False(File.Exists(file));
        }
    }
}
