/*
 * Stores ICaptureJob objects under string ids. Jobs are added, fetched, listed by author, date,
 * external, report, retry count or state, removed and cleaned up, and four events report creation,
 * removal, retention expiry and serialization errors.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("4947480F-8DD7-4774-8BA0-E822FE790C03")]
    public interface IJobStorageManager : IRefObject, IDisposable
    {
        event JobCreatedEventHandler jobCreated;
        event JobRemovedEventHandler jobRemoved;
        event RetentionPeriodExceededEventHandler retentionPeriodExceeded;
        event SerializationErrorEventHandler serializationError;
        void addJob(ICaptureJob arg1);
        /// <summary>
        /// cleanup and cleanupJob take the same int and string, but only cleanupJob returns a bool.
        /// </summary>
        void cleanup(int arg1, string arg2);
        bool cleanupJob(int arg1, string arg2);
        ICaptureJob getJob(string arg1);
        string[] listActionsForJob(string arg1);
        string[] listAuthors();
        /// <summary>
        /// Returns a single string, where listActionsForJob returns an array.
        /// </summary>
        string listJobForAction(string arg1);
        string[] listJobs();
        string[] listJobsByAuthor(string arg1);
        string[] listJobsByDate(string arg1, string arg2);
        string[] listJobsByExternal(string arg1);
        string[] listJobsByReport(string arg1);
        string[] listJobsByRetry(int arg1);
        string[] listJobsByState(int arg1);
        void removeJob(string arg1, int arg2);
        void reset();
    }
}
