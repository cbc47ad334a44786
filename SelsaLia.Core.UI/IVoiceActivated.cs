using System.Collections.Generic;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A page whose voice commands are live while its window is key; the window manager adds
    /// VoiceCommands to the field manager the page gives.
    /// </summary>
    public interface IVoiceActivated
    {
        FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager);

        List<FieldCommand> VoiceCommands { get; }
    }
}
