using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using DesktopDictation.InsertTextAlternative;

namespace SelsaLia.macOS.Lib
{
    public class KeySender : IKeySender
    {
        public KeySender()
        {
        }

        /// <summary>
        /// macOS has no other way to insert text into a web page field than the browser extension,
        /// so this declines and the caller sends the text through the extension.
        /// </summary>
        public bool AttemptInsertTextUsingAltMethod(string text, ITextControl textControl, TextInsertMethod defautMethod = TextInsertMethod.InsertText)
        {
            return false;
        }
    }
}
