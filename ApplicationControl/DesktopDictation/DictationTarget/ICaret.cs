/*
 * Reports the caret's client rectangle through an out parameter.
 */
using System.Drawing;

namespace DesktopDictation.DictationTarget
{
    public interface ICaret
    {
        void GetClientRectangle(out Rectangle rec);
    }
}
