/*
 * Shows messages and modal dialogs, reports whether a dialog is open, and closes alerts or the
 * current dialog.
 */
using System.Diagnostics.CodeAnalysis;

namespace ApplicationControl.Core.NotificationDisplay
{
    /// <summary>
    /// Explicit values leave 3 to 5 unused, and Button1 follows at 8.
    /// </summary>
    public enum DialogResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
        Button1 = 8,
    }

    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
        /// <summary>
        /// Alias of OK with the same value 0.
        /// </summary>
        Ok = OK,
    }

    public interface INotificationDisplay
    {
        void ShowMessage(ShowMessageNotification message);
        DialogResult ShowDialog(DialogRequest request);
        bool IsDialogShowing();
        void CloseVisibleAlerts();
        void CloseCurrentDialog();
    }

    public interface INotificationMessage
    {
        void SendMessage();
        bool IsDelayed { get; set; }
    }
}
