/*
 * Gets the text field for a window, optionally narrowed by a control id.
 */
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IApplicationTextFieldFactory
    {
        ApplicationInterfaceLib.Core.IApplicationTextField GetInstance(IAppWindow appWin, string controlId = "");
    }
}
