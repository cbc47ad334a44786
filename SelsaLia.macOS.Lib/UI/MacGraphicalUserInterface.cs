/*
 * Implements the graphical user interface contract for macOS; Wait returns immediately.
 */
using DesktopDictation.DictationTarget;

namespace SelsaLia.macOS.Lib.UI
{
	public class MacGraphicalUserInterface : IGraphicalUserInterface
	{
		public void Wait()
		{

		}
	}
}
