/*
 * Runs start-up permission checks in the splash window and reports completion through
 * ChecksPassed. RunChecksAsync checks microphone, accessibility and keychain access in that order
 * and posts each step's status to ActivityLabel on the main queue. A restricted or denied
 * microphone ends the sequence with a message, and ChecksPassed is then not raised. The
 * accessibility step waits until access is granted, and the keychain step retries a bounded number
 * of times before launch continues.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Foundation;
using AppKit;
using Security;
using CoreFoundation;
using AVFoundation;

using SelsaLia.macOS.Lib;

namespace SelsaLia.macOS.UI
{
    [Register("SplashScreenWindowController")]
    public class SplashScreenWindowController : NSWindowController
    {
        [Outlet]
		NSTextField ActivityLabel { get; set; }

        [Outlet]
		NSProgressIndicator ProgressIndicator { get; set; }

        [Outlet]
		NSTextField VersionNumberLabel { get; set; }

		/// <summary>
		/// Raised at the end of RunChecksAsync with the stored notification, which is null when the
		/// parameterless constructor was used.
		/// </summary>
		public event Action<NSNotification> ChecksPassed;
		NSNotification notification;

		public SplashScreenWindowController(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public SplashScreenWindowController(NSCoder coder) : base(coder)
		{
		}

		public SplashScreenWindowController() : base("SplashScreenWindow")
		{
		}

		public SplashScreenWindowController(NSNotification notification) : base("SplashScreenWindow") 
		{
			this.notification = notification;
		}

		public override void AwakeFromNib()
        {
			base.AwakeFromNib();

            VersionNumberLabel.StringValue = "Version " + NSBundle.MainBundle.ObjectForInfoDictionary ("CFBundleVersion").ToString();
        }

        public new SplashScreenWindow Window
        {
            get { return (SplashScreenWindow)base.Window; }
        }

        public async Task RunChecksAsync()
        {
            var version = NSProcessInfo.ProcessInfo.OperatingSystemVersion;

            // The microphone prompt applies to macOS 10.14 and later; earlier releases skip the
            // check.
            if (version.Major > 10 || (version.Major == 10 && version.Minor >= 14)) {
                // Example: 10.13 skips this block, while 10.14 and 11.0 run it.
                SetActivityLabel ("Detecting Microphone Access..");

                var microphoneAuthorization = AVCaptureDevice.GetAuthorizationStatus (AVAuthorizationMediaType.Audio);

                switch (microphoneAuthorization) {
                    case AVAuthorizationStatus.Restricted:
                        this.ProgressIndicator.StopAnimation (null);
                        SetActivityLabel ("You are unable to grant Microphone Access due to restrictions on your macOS user account. Please contact your System Administrator for assistance.");
                        return;
                    case AVAuthorizationStatus.Denied:
                        SetActivityLabel ("You have previously denied Microphone Access. Please enable Microphone Access in System Preferences.");
                        return;
                    case AVAuthorizationStatus.NotDetermined:
                        // Only NotDetermined shows the system prompt; Authorized falls through the
                        // switch and moves on to the next check.
                        var accessGranted = await AVCaptureDevice.RequestAccessForMediaTypeAsync (AVMediaType.Audio);
                        
                        if (!accessGranted)
                        {
						    SetActivityLabel("You have denied Microphone Access. Please enable Microphone Access in System Preferences.");
                            return;
                        }

                        break;
                }
            }

			SetActivityLabel("Detecting Accessibility Access..");
			var accessibilityService = new AccessibilityService();

			if (!accessibilityService.IsEnabled(true))
			{
				SetActivityLabel("Accessibility Access is disabled. Please enable Accessibility Access in System Preferences.");

				// IsEnabled gets true only on the first check and false while polling. The method
				// stays here, checking once per second, until access is enabled.
				while (!accessibilityService.IsEnabled(false))
				{
					System.Threading.Thread.Sleep(1000);
				}

			}

			SetActivityLabel("Detecting Keychain Access..");

            // The first lookup is followed by up to five retries one second apart, so there are
            // six lookups at most. Success, NoSuchKeyChain and ItemNotFound end the retries at
            // once; any other status is retried.
            var attemptCounter = 1;
			var secResult = SecKeyChain.FindGenericPassword("welrevan.selsalia", MacDataProtection.UserName, out var passwordData);

            while (secResult != SecStatusCode.Success
                && secResult != SecStatusCode.NoSuchKeyChain
                && secResult != SecStatusCode.ItemNotFound
                && attemptCounter <= 5)
            {
                System.Threading.Thread.Sleep(1000);
				secResult = SecKeyChain.FindGenericPassword("welrevan.selsalia", MacDataProtection.UserName, out passwordData);
                attemptCounter++;
            }

            SetActivityLabel("Launching..");

			ChecksPassed?.Invoke(notification);
		}

		private void SetActivityLabel(string message)
		{
			// AppKit controls must be updated on the main thread, and RunChecksAsync may continue
			// elsewhere after its await, so each label change is queued to the main queue.
			DispatchQueue.MainQueue.DispatchAsync(() =>
			{
				ActivityLabel.StringValue = message;
			});
		}

		/// <summary>
		/// Disposes and clears each outlet that is set, so a second call does nothing.
		/// </summary>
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
