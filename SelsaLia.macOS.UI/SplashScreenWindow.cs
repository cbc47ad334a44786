using System;
using Foundation;
using AppKit;

using Autofac;

using SelsaLia.Core.UI;

namespace SelsaLia.macOS.UI
{
	/// <summary>
	/// The register name must match the class named in the XIB for the window to load as this type.
	/// </summary>
	[Register("SplashScreenWindow")]
	public class SplashScreenWindow : NSWindow
	{

		/// <summary>
		/// A borderless window does not become key by default; forcing true lets the splash take
		/// keyboard focus.
		/// </summary>
		public override bool CanBecomeKeyWindow
		{
			get { return true; }
		}

		#region Constructors

		// Called when created from unmanaged code
		public SplashScreenWindow(IntPtr handle) : base(handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SplashScreenWindow(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}

		#endregion
	}
}
