using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using AVFoundation;
using CoreFoundation;
using SelsaLia.macOS.Lib;
using Foundation;
using Security;

namespace SelsaLia.macOS.UI
{
	[Register("SplashScreenWindow")]
	public class SplashScreenWindow : AppKit.NSWindow
	{
		public override bool CanBecomeKeyWindow
		{
			get
			{
				return true;
			}
		}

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
	}

	public partial class SplashScreenWindowController
	{
		void SetActivityLabel(string message)
		{
			DispatchQueue.MainQueue.DispatchAsync(() =>
			{
				ActivityLabel.StringValue = message;
			});
		}


		public async Task RunChecksAsync()
		{
			
			var osVersion = NSProcessInfo.ProcessInfo.OperatingSystemVersion;
			if (osVersion.Major > 10 || (osVersion.Major == 10 && osVersion.Minor >= 14))
			{
				
				SetActivityLabel("Detecting Microphone Access..");
				var micStatus = AVCaptureDevice.GetAuthorizationStatus(AVAuthorizationMediaType.Audio);
				bool captureAccess = false;
				switch (micStatus)
				{
					case AVAuthorizationStatus.Authorized:
						captureAccess = true;
						break;
					case AVAuthorizationStatus.Denied:
						break;
					case AVAuthorizationStatus.Restricted:
						ProgressIndicator.StopAnimation(null);
						SetActivityLabel(
							"You are unable to grant Microphone Access due to restrictions on your macOS user account. Please contact your System Administrator for assistance.");
						return;
					case AVAuthorizationStatus.NotDetermined:
						var granted = await AVCaptureDevice.RequestAccessForMediaTypeAsync(AVMediaType.Audio);
						captureAccess = granted;
						break;
					default:
						captureAccess = true;
						break;
				}

				if (!captureAccess)
				{
					switch (micStatus)
					{
						case AVAuthorizationStatus.Denied:
							SetActivityLabel(
								"You have previously denied Microphone Access. Please enable Microphone Access in System Preferences.");
							break;
						default:
							SetActivityLabel(
								"You have denied Microphone Access. Please enable Microphone Access in System Preferences.");
							break;
					}

					return;
				}
			}
			
			SetActivityLabel("Detecting Accessibility Access..");
			var service = new AccessibilityService();
			if (!service.IsEnabled(true))
			{
				SetActivityLabel("Accessibility Access is disabled. Please enable Accessibility Access in System Preferences.");
				while (!service.IsEnabled(false))
				{
					Thread.Sleep(1000);
				}
			}
			SetActivityLabel("Detecting Keychain Access..");
			var i = 1;
			SecStatusCode code = SecKeyChain.FindGenericPassword("welrevan.selsalia", MacDataProtection.UserName, out var passwordBytes);
			while (code!=SecStatusCode.Success && code != SecStatusCode.NoSuchKeyChain && code != SecStatusCode.ItemNotFound && i <=5)
			{
				Thread.Sleep(1000);
				code = SecKeyChain.FindGenericPassword("welrevan.selsalia", MacDataProtection.UserName, out passwordBytes);
				i++;
			}
			SetActivityLabel("Launching..");
			ChecksPassed?.Invoke(notification);
		}

		[Outlet]
		AppKit.NSTextField ActivityLabel { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator ProgressIndicator { get; set; }

		[Outlet]
		AppKit.NSTextField VersionNumberLabel { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (ActivityLabel != null)
			{
				ActivityLabel.Dispose();
				ActivityLabel = null;
			}

			if (ProgressIndicator != null)
			{
				ProgressIndicator.Dispose();
				ProgressIndicator = null;
			}

			if (VersionNumberLabel != null)
			{
				VersionNumberLabel.Dispose();
				VersionNumberLabel = null;
			}
		}
	}
}
