using AppKit;
using ApplicationControl.Core;
using Foundation;
using CoreGraphics;
using SelsaLia.Core.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.macOS.UI.Renderers;

[assembly: ExportRenderer(typeof(SelsaLia_Core_UIPage), typeof(SpeechBoxPageRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	/// <summary>
	/// Also registered for the same page type as PillPageRenderer. It adds nothing to the base
	/// PageRenderer.
	/// </summary>
	public class SpeechBoxPageRenderer : PageRenderer
	{
		public SpeechBoxPageRenderer() : base()
		{
		}
	}
}
