using AppKit;
using ApplicationControl.Core;
using Foundation;
using CoreGraphics;
using SelsaLia.Core.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.macOS.UI.Renderers;

[assembly: ExportRenderer(typeof(SelsaLia.Core.UI.Pages.SpeechBoxPage), typeof(SpeechBoxPageRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	/// <summary>
	/// Registered for the SpeechBoxPage. It adds nothing to the base PageRenderer.
	/// </summary>
	public class SpeechBoxPageRenderer : PageRenderer
	{
		public SpeechBoxPageRenderer() : base()
		{
		}
	}
}
