/*
 * A message with code, title, text and severity that can be shown now or queued for later.
 * SendMessage routes it back through Notification.ShowMessage, which either displays it or queues
 * it again.
 */
using System;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core.NotificationDisplay {
    public class ShowMessageNotification : INotificationMessage {
        public ShowMessageNotification(int messageCode, string title, string message, NotificationLevel level) {
            Code = messageCode;
            Title = title;
            Message = message;
            Level = level;
        }

        /// <summary>
        /// Uses exception.ToString(), so the shown text includes type, message and stack trace; a
        /// null exception throws before the other constructor runs.
        /// </summary>
        public ShowMessageNotification(int messageCode, string title, Exception exception, NotificationLevel level) :
            this(messageCode, title, exception.ToString(), level) {
        }

        public int Code { get; set; }
        public string Title { get; set; }
        public NotificationLevel Level { get; set; }
        public bool IsDelayed { get; set; }

        public string Message { get; set; }


        public override string ToString() {
            return $"Code: {Code}, Title: {Title}, Message: {Message}, Level: {Level}, IsDelayed: {IsDelayed}";
        }

        public void SendMessage() {
            Notification.ShowMessage(this);
        }
    }
}
