/*
 * Specializes AudioMarkerManager for a ButtonMappingExecutor source, passing both constructor
 * arguments unchanged to the base constructor.
 */
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.RecognizerMonitoring;

namespace SelsaLia.Core.UI
{
	public class BtnExecutorAudioMarkerManager : AudioMarkerManager
	{
		public BtnExecutorAudioMarkerManager(ButtonMappingExecutor sourceClass, RecordingControl recordingControl)
			:base(sourceClass, recordingControl)
		{
		}

	}
}
