/*
 * Static entry point for user-facing messages and dialogs, forwarding them to whichever
 * INotificationDisplay has been assigned. Until a display is set, ShowMessage marks the message
 * delayed and CloseVisibleAlerts queues a close request, both handing off to DelayedNotifications.
 * That timer later calls SendMessage, which comes back into these same methods. Dialogs cannot be
 * deferred: ShowDialog throws when no display is set, while IsDialogShowing and CloseCurrentDialog
 * treat that case as no dialog.
 */
using System;
using System.Reflection;
using ApplicationInterfaceLib.Core;
using log4net;

namespace ApplicationControl.Core.NotificationDisplay {
    public class Notification {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Write-only from outside; once it is set, queued messages go through on their next
        /// replay.
        /// </summary>
        public static INotificationDisplay NotificationDisplay { private get; set; }

        public static void ShowMessage(int messageCode, string title, string message, NotificationLevel level) {
            ShowMessage(new ShowMessageNotification(messageCode, title, message, level));
        }

        public static void ShowMessage(ShowMessageNotification message) {
            // This runs before validation and before any deferral, so a message that is queued and
            // replayed is logged on each attempt.
            _log.Info(message.ToString());

            ValidateNotificationMessage(message);

            if (SetDelayedNotificationIfMainNotReady(message)) {
                return;
            }

            if (NotificationDisplay != null) {
                NotificationDisplay.ShowMessage(message);
            } else {
                if (!message.IsDelayed) {
                    throw new InvalidOperationException("NotificationDisplay is not set.");
                }
            }
        }

        public static DialogResult ShowDialog(DialogRequest request) {
            if (NotificationDisplay == null) {
                throw new NullReferenceException("NotificationDisplay is not set.");
            }

            // The answer is logged next to the request's ToString, which gives title, message and
            // buttons.
            DialogResult result = NotificationDisplay.ShowDialog(request);
            _log.Info($"{request} -- ANSWER: {result}");
            return result;
        }

        public static void CloseVisibleAlerts() {
            if (NotificationDisplay == null) {
                DelayedNotifications.AddDelayedNotification(new CloseAlertsNotificationMessage { IsDelayed = true });
            } else {
                NotificationDisplay.CloseVisibleAlerts();
            }
        }

        public static bool IsDialogShowing() {
            return NotificationDisplay?.IsDialogShowing() ?? false;
        }

        public static void CloseCurrentDialog() {
            NotificationDisplay?.CloseCurrentDialog();
        }

        private static bool SetDelayedNotificationIfMainNotReady(INotificationMessage message) {
            if (NotificationDisplay != null) {
                return false;
            }

            message.IsDelayed = true;

            DelayedNotifications.AddDelayedNotification(message);

            return true;
        }

        private static void ValidateNotificationMessage(ShowMessageNotification notificationMessage) {
            if (notificationMessage == null) {
                throw new ArgumentNullException(nameof(notificationMessage));
            }

            // Null and empty messages are both rejected; the exception constructor of
            // ShowMessageNotification fills Message from the exception text.
            if (string.IsNullOrEmpty(notificationMessage.Message)) {
                throw new ArgumentException("No message or exception in the notification message to display.",
                                            nameof(notificationMessage));
            }
        }
    }
}
