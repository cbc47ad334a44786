/*
 * Holds notification messages that arrive before a display exists and replays them one per timer
 * tick. AddDelayedNotification appends to a shared static list and enables a one-second timer via
 * UiThreadUtil.BeginInvoke. Each Elapsed event either turns the timer off when the list is empty
 * or sends the head message and then removes it. Messages therefore go out in arrival order,
 * roughly one per second. A ShowMessageNotification sent while the display is still unset queues
 * itself again and so moves to the back of the list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Timers;
using log4net;

namespace ApplicationControl.Core.NotificationDisplay {
    public static class DelayedNotifications {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly List<INotificationMessage> _delayedNotifications = new List<INotificationMessage>();

        /// <summary>
        /// The interval is 1000 ms; the timer starts disabled and is enabled only in
        /// AddDelayedNotification.
        /// </summary>
        private static readonly Timer DisplayDelayedNotificationsTimer = new Timer(1000);

        /// <summary>
        /// Head of the queue; indexing throws on an empty list, so callers check Count first.
        /// </summary>
        private static INotificationMessage NextDelayedNotification => _delayedNotifications[0];


        static DelayedNotifications() {
            DisplayDelayedNotificationsTimer.Elapsed += Timer_Elapsed;
        }

        public static void AddDelayedNotification(INotificationMessage notificationMessage) {
            _delayedNotifications.Add(notificationMessage);

            UiThreadUtil.BeginInvoke(() => { DisplayDelayedNotificationsTimer.Enabled = true; });
        }

        private static void Timer_Elapsed(object sender, ElapsedEventArgs elapsedEventArgs) {
            if (DisableTimerIfNoNotifications()) {
                return;
            }

            DisplayNextDelayedNotification();
        }

        private static bool DisableTimerIfNoNotifications() {
            if (_delayedNotifications.Count >= 1) {
                return false;
            }

            DisplayDelayedNotificationsTimer.Enabled = false;

            return true;
        }

        private static void DisplayNextDelayedNotification() {
            if (_delayedNotifications.Count < 1) {
                return;
            }

            var notification = NextDelayedNotification;

            try {
                notification.SendMessage();
            } catch (NullReferenceException) {
                // A NullReferenceException leaves the message at the head, so it is tried again on
                // the next tick.
                return;
            } catch (Exception exception) {
                // Any other failure is logged, and the removal below then drops the message.
                _log.Error($"Unable to display this delayed message '{notification}'", exception);
            }

            _delayedNotifications.RemoveAt(0);
        }
    }
}
