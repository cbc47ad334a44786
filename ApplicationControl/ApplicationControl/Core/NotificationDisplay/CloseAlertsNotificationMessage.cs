/*
 * A notification message whose sending asks Notification to close the visible alerts, queuing a
 * new one if no display is set yet.
 */
namespace ApplicationControl.Core.NotificationDisplay {
    public class CloseAlertsNotificationMessage : INotificationMessage {
        public bool IsDelayed { get; set; }

        public void SendMessage() {
            Notification.CloseVisibleAlerts();
        }
    }
}
