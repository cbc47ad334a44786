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
    }
}
