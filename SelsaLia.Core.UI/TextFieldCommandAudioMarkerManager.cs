/*
 * Specializes AudioMarkerManager for a FieldExecutorTextField, adding nothing beyond passing it
 * and the RecordingControl to the base constructor.
 */
namespace SelsaLia.Core.UI
{
    using ApplicationControl.Core.DictationTarget;
    using Core.RecognizerMonitoring;
    
    public class TextFieldCommandAudioMarkerManager : AudioMarkerManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TextFieldCommandAudioMarkerManager(FieldExecutorTextField sourceClass, RecordingControl recordingControl)
            : base(sourceClass, recordingControl)
        {
        }
    }
}
