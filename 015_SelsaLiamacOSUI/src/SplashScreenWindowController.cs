/*
 * Controls the splash window loaded from the SplashScreenWindow nib. On load it applies the Aqua
 * appearance and shows the bundle version. It keeps the launch notification so RunChecksAsync can
 * hand it to ChecksPassed subscribers once the checks finish.
 */
using Foundation;
using System;
using System.Linq;
using AppKit;
using SelsaLia.macOS.Lib;

namespace SelsaLia.macOS.UI
{
	[Register("SplashScreenWindowController")]
	public partial class SplashScreenWindowController : NSWindowController
	{
		private NSNotification notification;

		public event Action<NSNotification> ChecksPassed;

		#region Constructors

		// Called when created from unmanaged code
		public SplashScreenWindowController(IntPtr handle) : base(handle)
		{

		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public SplashScreenWindowController(NSCoder coder) : base(coder)
		{
		}

		public SplashScreenWindowController() : base("SplashScreenWindow")
        {
        }

		/// <summary>
		/// The parameterless constructor leaves the notification null, and ChecksPassed handlers
		/// then receive null.
		/// </summary>
		public SplashScreenWindowController(NSNotification notification) : base("SplashScreenWindow")
		{
			this.notification = notification;
		}

		#endregion

		// Shared initialization code
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			MacAquaAppearance.Apply(Window);
			// CFBundleVersion is read from the main bundle's Info.plist.
			VersionNumberLabel.StringValue = "Version " + NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion").ToString();
		}

		//strongly typed window accessor
		public new SplashScreenWindow Window
		{
			get
			{
				return (SplashScreenWindow)base.Window;
			}
		}
	}
}
