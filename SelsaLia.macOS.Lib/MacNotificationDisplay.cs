/*
 * Shows dialogs and brief alerts through the app's page and window services, and turns clicks on
 * macOS user notifications into dialogs. The constructor makes a nested delegate the default
 * notification center's delegate. ShowDialog builds an ErrorPage from the request and marks a
 * dialog as showing until the page reports closing or one of the close methods runs.
 */
using System;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using SelsaLia.Core.UI.AlertMessage;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel;
using Foundation;
using log4net;

namespace SelsaLia.macOS.Lib
{
	public class MacNotificationDisplay : INotificationDisplay
	{
		private class MacUserNotificationCenterDelegate : NSUserNotificationCenterDelegate
		{
			private readonly INotificationDisplay _notificationDisplay;

			public MacUserNotificationCenterDelegate(INotificationDisplay notificationDisplay)
			{
				_notificationDisplay = notificationDisplay;
			}

			/// <summary>
			/// Bridging constructors the Xamarin runtime calls when it creates the managed object
			/// for an existing native one; _notificationDisplay stays null on these paths.
			/// </summary>
			protected internal MacUserNotificationCenterDelegate(IntPtr handle) : base(handle)
			{
			}

			protected MacUserNotificationCenterDelegate(NSObjectFlag t) : base(t)
			{
			}

			/// <summary>
			/// Returning true makes the center show notifications even while this app is frontmost.
			/// </summary>
			public override bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification)
			{
				return true;
			}

			public override void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification)
			{
				center.RemoveDeliveredNotification(notification);
				// The delivered notification is removed first. The dialog is then shown on the UI
				// thread with an OK button, the notification's title and its informative text.
				UiThreadUtil.Invoke(() =>
				{
					_notificationDisplay.ShowDialog(new DialogRequest
					{
						Buttons = MessageBoxButton.Ok,
						Message = notification.InformativeText,
						Title = notification.Title
					});
				});	
			}
		}
		private bool _isDialogShowing;
		private readonly IPageFactory _pageFactory;
		private readonly IWindowManager _windowManager;

		private readonly NSUserNotificationCenter _userNotificationCenter;

		public MacNotificationDisplay(IPageFactory pageFactory, IWindowManager windowManager)
		{
			_pageFactory = pageFactory;
			_windowManager = windowManager;

			_userNotificationCenter = NSUserNotificationCenter.DefaultUserNotificationCenter;
			_userNotificationCenter.Delegate = new MacUserNotificationCenterDelegate(this);
		}

		public void CloseCurrentDialog()
		{
			_windowManager.CloseModalWindow();
			_isDialogShowing = false;
		}

		public void CloseVisibleAlerts()
		{
			_windowManager.CloseModalWindow();
			_isDialogShowing = false;
		}

		public bool IsDialogShowing()
		{
			return _isDialogShowing;
		}

		public DialogResult ShowDialog(DialogRequest request)
		{
			_isDialogShowing = true;
			var errorPage = _pageFactory.Create<ErrorPage, ErrorPageViewModel>(_pageFactory, request.Buttons, request.OverrideButtonText);
			errorPage.ViewModel.Message = request.Message;
			errorPage.ViewModel.SwitchIsToggled = request.CheckboxIsChecked;
			errorPage.ViewModel.SwitchText = request.CheckboxText;
			errorPage.ViewModel.Title = request.Title;
			errorPage.ViewModel.ClosePageTriggered += (sender, e) =>
			{
				_isDialogShowing = false;
			};
			errorPage.Show();
			// Returns whatever result the view model holds once Show returns.
			return errorPage.ViewModel.DialogResult;
		}

		public void ShowMessage(ShowMessageNotification message)
		{
			// A null message is shown as empty text.
			new PillAlertMessage(message.Message ?? "", _windowManager, _pageFactory, 350f, 50f, 3000).Show(false);
		}
	}
}
