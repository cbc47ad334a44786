/*
 * Lists recognizerDescriptors and manages recognizer downloads: it checks availability, schedules
 * a download that returns a string, looks up a pending task id and reports float progress.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("D4EA3C3D-81B0-4023-A616-D466F757E1C1")]
    public interface IRecognizerModeProvider : IRefObject, IDisposable
    {
        IRecognizerDescriptor[] recognizerDescriptors { get; }
        string getPendingRecognizerDownloadTaskId(string arg1);
        /// <summary>
        /// Each query has a one-string and a three-string form; the speaker variant has only the
        /// three-string form.
        /// </summary>
        string getPendingRecognizerDownloadTaskId(string arg1, string arg2, string arg3);
        float getRecognizerDownloadProgress(string arg1);
        bool isRecognizerAvailable(string arg1);
        bool isRecognizerAvailable(string arg1, string arg2, string arg3);
        string scheduleRecognizerDownload(string arg1);
        string scheduleRecognizerDownload(string arg1, string arg2, string arg3);
        string scheduleRecognizerDownloadForSpeaker(string arg1, string arg2, string arg3);
    }
}
