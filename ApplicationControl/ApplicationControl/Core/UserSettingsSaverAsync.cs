/*
 * Queues user-settings saves onto one MyBackgroundWorker that is shared through a static
 * singleton, so the caller returns before the save runs. AsyncSaveSettings builds client info from
 * the session on the caller's thread, wraps the save and its logging in a task, queues it, then
 * raises SettingsSaved at once. QueueTask lets other code put work on the same queue.
 * WaitForCompletionOfAsyncTasks blocks for a bounded time while queued work drains.
 */
using System;
using Interop.AnyModalCaptureCLR;
using log4net;
using DesktopDictation;
using System.Reflection;
using System.Threading;
using ApplicationControl.Core.Profile;

namespace ApplicationControl.Core
{
    public class UserSettingsSaverAsync
    {
        public MyBackgroundWorker _worker = new MyBackgroundWorker();
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly UserSettingsSaverAsync _singleton = new UserSettingsSaverAsync();

        /// <summary>
        /// Raised on the caller's thread once settings are queued to be saved; the settings object
        /// already holds the change.
        /// </summary>
        public event Action<IUserSettings> SettingsSaved;

        public static UserSettingsSaverAsync GetSingleton()
        {
            return _singleton;
        }

        public void AsyncSaveSettings(IUserManager userManager, IUserSettings settings, UserSessionDetails sessionDetails)
        {
            // Built on the caller's thread before queueing; the task only turns it into JSON
            // later, when it runs.
            var clientInfo = new ClientInfo(sessionDetails);

            MyBackgroundWorker.TaskDelegate task = () =>
            {
                // Names the thread only while it has no name, so an existing name is left in
                // place.
                if (Thread.CurrentThread.Name == null)
                {
                    Thread.CurrentThread.Name = "AsyncSaveSettingsThread";
                }
                
                // Read into locals so both log lines report the same values, whatever the save
                // does to the settings object.
                string speakerId = settings.speakerId;
                int version = settings.version;
                int changeIteration = settings.changeIteration;
                _log.Info("About to save settings for speakerId = " + speakerId + ". Current version: " + version + ", change iteration: " + changeIteration);
                userManager.saveUserSettingsWithClientInfo(settings, clientInfo.ToJsonString());
                _log.Info("Right after saving settings for speakerId = " + speakerId + ". Current version: " + version + ", change iteration: " + changeIteration);
            };

            _worker.queueTask(task);
            SettingsSaved?.Invoke(settings);
        }

        public void QueueTask(MyBackgroundWorker.TaskDelegate task)
        {
            _worker.queueTask(task);
        }

        public void WaitForCompletionOfAsyncTasks()
        {
            // Note: this is to cover some old DDClient-based code.
            _log.Info("");
            // The wait is bounded by 3000, in whatever unit MyBackgroundWorker uses, so shutdown
            // cannot hang on a stuck save.
            _worker.waitForCompletion(3000);
            _log.Info("done");
        }
    }
}
