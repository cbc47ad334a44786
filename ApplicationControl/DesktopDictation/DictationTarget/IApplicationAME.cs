/*
 * Text field with new-line and paragraph insertion, and the raw editor control.
 */
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IApplicationAME : IApplicationTextField
    {
        object EditorCtrlObject { get; }

    void InsertNewLine();

    void InsertParagraph();
  }
 }
