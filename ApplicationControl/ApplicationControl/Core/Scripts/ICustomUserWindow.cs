/*
 * Contract for a dialog built by a script: BeginUserDialog sets the size, title and a method name,
 * the Add calls place controls at a given left, top, width and height, and Show displays the
 * dialog. Once WindowStatus reports how the dialog closed, the Get calls read control values back
 * by name.
 */
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace ApplicationControl.Core.Scripts
{
    /// <summary>
    /// ComVisible exposes the interface to COM clients, so script hosts can call it.
    /// </summary>
    [ComVisible(true)]
    public interface ICustomUserWindow
    {
        CustomUserWindowStatus WindowStatus { get; }

        void AddButton(string content, double left, double top, double width, double height,string id="");

        void AddCheckBox(double left, double top, double width, double height, string content,string id="");

        void AddGroupBox(double left, double top, double width, double height, string content,string id="");

        void AddImage(double left, double top, double width, double height, string imageFilePath,string id="");

        void AddLabel(double left, double top, double width, double height, string content,string id="",int val=1);

        void AddRadioButton(string groupName, bool isChecked, int radioButtonTag, double left, double top, double width, double height, string content, string id = "");

        void AddTextBox(double left, double top, double width, double height,  string id="");

        void BeginUserDialog(double width, double height, string windowTitle = "", string methodName="");

        void Close();

        void Dispose();

        int GetCheckBoxValue(string name);

        int GetOptionGroupValue(string name);

        string GetTextBoxValue(string name);

        void Show();
    }
}
