/*
 * Reports the caret rectangle of the focused text element by asking the accessibility service for
 * the focused application, then that application's focused element, then that element's caret
 * bounds.
 */
using System.Drawing;
using DesktopDictation.DictationTarget;

namespace SelsaLia.macOS.Lib
{
	public class MacCaret : ICaret
	{
		private readonly AccessibilityService _accessibilityService;

		public MacCaret(AccessibilityService accessibilityService)
		{
			_accessibilityService = accessibilityService;
		}

		public void GetClientRectangle(out Rectangle rec)
		{
			var applicationId = _accessibilityService.GetFocusedApplication();
			var focusedUIElement = _accessibilityService.GetFocusedUIElement(applicationId);
			rec = _accessibilityService.GetClientCaretRect(focusedUIElement);
		}
	}
}
