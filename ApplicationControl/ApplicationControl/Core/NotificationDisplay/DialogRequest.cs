/*
 * Describes a dialog for Notification.ShowDialog: title, message, buttons, an optional checkbox,
 * button text and default overrides, a help topic and a code. ToString supplies the request half
 * of the logged question-and-answer line.
 */
using ApplicationControl.Core.UI;

namespace ApplicationControl.Core.NotificationDisplay {
    public class DialogRequest {
        public MessageBoxButton Buttons;
        public string CheckboxText { get; set; }
        public bool CheckboxIsChecked { get; set; }

        public IFluencyForm ParentForm { get; set; }

        public string Title { get; set; }
        public string[] OverrideButtonText;
        public bool[] OverrideDefault;
        public string Message;

        public string HelpTopicID { get; set; }

        public int MessageCode;

        public DialogRequest() {
        }

        public DialogRequest(string messageText) {
            Message = messageText;
        }

        public override string ToString() {
            return $"Title: {Title}, Message: {Message}, Buttons: {Buttons}";
        }
    }
}
