/*
 * Runs the macro editor as a modal window. Show either brings an existing window forward or opens
 * a new one, restoring a saved position whose size is raised to the page minimums. Once the page
 * appears it hooks view-model events that open child dialogs parented to that window, scroll the
 * step list and close the page. Those dialogs cover availability, grammar, and confirming a save
 * despite a validation failure. Close saves the window position, raises Closing, then closes the
 * window.
 */
#region

using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.Converters;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Repository;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using FluentValidation.Results;
using WelreVan.Common;
using ResourceManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SelsaLia.Core.UI.Element.MMListView;

#endregion

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
	public partial class MacroView : ContentPage, IPositionRestorable, IClosablePage, IVoiceActivated
	{
		private static readonly AvailabilityConverter _availabilityConverter = new AvailabilityConverter();
		/// <summary>
		/// Static, so every MacroView instance shares one window identifier: Show on any instance
		/// reuses the window recorded by the last one shown, and child dialogs are parented to it.
		/// </summary>
		private static string _identifier;
		private IWindowManager _windowManager;
		private IPageFactory _pageFactory;
		private readonly WindowPositionRepository windowPositionRepository;
		private ApplicationListLoader _appListLoader;
		/// <summary>
		/// Raised by Close just before the window is closed, and only when a window identifier
		/// exists.
		/// </summary>
		public Action Closing;

		/// <summary>
		/// The sender must be a ContentView bound to an action view model. Highlight colours are
		/// refreshed before the clicked step takes focus.
		/// </summary>
		private void Handle_MouseDown(object sender, EventArgs<bool> e)
		{
			var selectedItem = (sender as ContentView).BindingContext as BaseActionViewModel;
			ViewModel.UpdateHighlightedColor();
			selectedItem.GiveImmediateFocus();
		}

		/// <summary>
		/// Switches the view model to the steps tab, then gives the tab change 200 ms on the UI
		/// thread before moving focus to the text snippet button.
		/// </summary>
		public void MacroStepsClicked(object sender, EventArgs e)
		{
			ViewModel.MacroTabSelected?.Execute("Steps");
			UiThreadUtil.Invoke(new Action(async () => {
				await Task.Delay(200);
				this.TextsnippetBtn.Focus();
			}));
		}

		public void MacroDetailsClicked(object sender, EventArgs e)
		{
			ViewModel.MacroTabSelected?.Execute("Details");
			UiThreadUtil.Invoke(new Action(async () => {
				await Task.Delay(200);
				this.MacroDescription.Focus();
			}));
		}

		public void Handle_Focused(object sender, FocusEventArgs e)
		{
			Console.WriteLine("Focus");
		}

		public void Handle_Unfocused(object sender, FocusEventArgs e)
		{
			Console.WriteLine("UnFocus");
		}

		/// <summary>
		/// The application list loader is created and initialized here and later supplies the
		/// application list to the availability dialog. BindingContext is not set here, so
		/// ViewModel stays null until the caller assigns a MacroViewModel.
		/// </summary>
		public MacroView(IWindowManager windowManager, IPageFactory pageFactory, WindowPositionRepository windowPositionRepository)
		{
			_windowManager = windowManager;
			_pageFactory = pageFactory;
			_appListLoader = new ApplicationListLoader();
			_appListLoader.Initialize();
			this.windowPositionRepository = windowPositionRepository;

			InitializeComponent();
		}

		/// <summary>
		/// Yields null when the binding context is absent or of another type; most members below
		/// dereference it without a check.
		/// </summary>
		public MacroViewModel ViewModel => BindingContext as MacroViewModel;

		public bool WindowLocationSharable
		{
			get { return true; }
		}

		public string WindowPrefix
		{
			get
			{
				return "MacrosView";
			}
		}

		public bool ShouldRestoreLocation
		{
			get
			{
				return true;
			}
		}

		public bool ShouldPersistLocation
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Runs on every context change and reads ViewModel directly, so the context must be a
		/// MacroViewModel. Inherited macros get 544 instead of 518, and the same value becomes the
		/// minimum height that Show later enforces on a restored size.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			MacroLayout.Margin = new Thickness(15, 70, 15, 15);
			TabLayout.Margin = new Thickness(15, 44, 15, 15);
			HeightRequest = ViewModel.IsInherited ? 544 : 518;
			MinimumHeightRequest = ViewModel.IsInherited ? 544 : 518;
			ForceLayout();
		}

		/// <summary>
		/// Focus starts on the name field. ShowError is assigned rather than added, so it replaces
		/// any earlier handler, while the other hooks are added with +=.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			this.NameElement.Focus();
			ViewModel.ScrollToEnd += ViewModel_ScrollToEnd;
			ViewModel.ShowAccessibilityTapped += ViewModel_ShowAccessibilityTapped;
			ViewModel.ShowGrammar += ViewModel_ShowGrammar;
			ViewModel.ShowError = ConfirmSaveDespiteFailureAsync;
			ViewModel.ClosePageTriggered += ViewModel_ClosePageTriggered;
		}

		private void ViewModel_ClosePageTriggered(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// If the shared identifier still names a live window, that window is brought to the front
		/// and no new window is opened.
		/// </summary>
		public void Show(string parentIdentifier = null)
		{
			if (_identifier != null)
			{
				if (_windowManager.IsWindowAlive(_identifier))
				{
					_windowManager.MakeWindowFrontAndKey(_identifier);
					return;
				}
			}

			ModalWindowOptions options = ModalWindowOptions.StandardDialog;
			options.Resizable = true;
			options.Minimizable = true;
			options.Activate = true;
			// Without a saved location the window opens at (-1, -1) with the requested size. A
			// saved height of 400 with a minimum of 518 is raised to 518.
			var size = windowPositionRepository.RetrieveLocation(this) ?? new Xamarin.Forms.Rectangle(-1, -1, this.WidthRequest, this.HeightRequest);

			if (size.Width < this.MinimumWidthRequest)
			{
				size.Width = this.MinimumWidthRequest;
			}

			if (size.Height < this.MinimumHeightRequest)
			{
				size.Height = this.MinimumHeightRequest;
			}

			_identifier = _windowManager.ShowModalWindow(this, new WindowFrame()
			{
				X = size.Left,
				Y = size.Top,
				Width = size.Width,
				Height = size.Height
			}, options);

			// Maximizes only when the final rectangle is exactly zero. The fallback rectangle has
			// -1 coordinates, so it never matches.
			if (size == Rectangle.Zero)
			{
				MaximizeTapped(this, EventArgs.Empty);
			}

			// Hooked only when a new window was opened, not when an existing one was brought
			// forward.
			ViewModel.ResizeWindow += MaximizeTapped;
		}

		/// <summary>
		/// Returns a task that completes with the dialog's yes/no answer. The dialog is parented to
		/// this editor window.
		/// </summary>
		private Task<bool> ConfirmSaveDespiteFailureAsync(ValidationFailure failure)
		{
			TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
			var dialogPage = _pageFactory.Create<Dialog, DialogViewModel>();
			dialogPage.ViewModel.Title = Localization.Get("Common.AreYouSureTitle");
			dialogPage.ViewModel.Message = failure.ErrorMessage + " " + Localization.Get("Common.AreYouSureSavePrompt");
			dialogPage.ViewModel.PositiveButtonText = Localization.Get("Common.SaveAnyway");
			dialogPage.ViewModel.NegativeButtonText = Localization.Get("Common.Cancel");

			// Declared as null first so the lambda can refer to itself and unsubscribe.
			// TrySetResult keeps a repeated result from throwing.
			EventHandler<bool> onResult = null;
			onResult = (s, e1) =>
			{
				if (onResult != null)
				{
					dialogPage.ViewModel.OnResult -= onResult;
				}

				result.TrySetResult(e1);
				dialogPage.Close();
			};

			dialogPage.ViewModel.OnResult += onResult;
			dialogPage.Show(_identifier);

			return result.Task;
		}

		/// <summary>
		/// The availability dialog gets a fresh list of the loaded applications. Saving forwards
		/// the chosen value to this editor's view model and closes the dialog, while cancelling
		/// only closes it.
		/// </summary>
		public void ShowAvailability(MacroModel macro)
		{
			var page = _pageFactory.Create<MacroAvailibilityView>();
			var viewModel = new MacroAvailabilityViewModel(macro, _appListLoader.Applications.Values.ToList());
			viewModel.ClosePageTriggered += (sender, e) =>
			{
				page.Close();
			};

			viewModel.AvailabilitySaved += (sender, e) =>
			{
				this.ViewModel.SaveAvailability(e.Value);
				page.Close();
			};

			page.BindingContext = viewModel;
			page.Show(_identifier);
		}

		/// <summary>
		/// The grammar editor is seeded with the current grammar. A null saved value leaves the
		/// grammar unchanged, but the dialog still closes.
		/// </summary>
		private void ViewModel_ShowGrammar(object sender, EventArgs<string> e)
		{
			var page = _pageFactory.Create<EditGrammarView, EditGrammarViewModel>();
			page.ViewModel.Grammar = this.ViewModel.Grammar;

			page.ViewModel.GrammarSaved += (s1, e1) =>
			{
				if (e1.Value != null)
				{
					this.ViewModel.Grammar = e1.Value.Grammar;
				}
				page.Close();
			};

			page.Show(_identifier);
		}

		private void ViewModel_ShowAccessibilityTapped(object sender, EventArgs<MacroModel> e)
		{
			ShowAvailability(e.Value);
		}

		/// <summary>
		/// Routes Close onto the UI thread when called from elsewhere.
		/// </summary>
		private void ClosePage(object sender, EventArgs e)
		{
			UiThreadUtil.BeginInvokeIfRequired(() =>
			{
				Close();
			});
		}

		/// <summary>
		/// Before any window has been shown this does nothing. Either way it reports true.
		/// </summary>
		public bool Close()
		{
			if (_identifier != null)
			{
				windowPositionRepository.PersistLocation(_identifier, this);
				Closing?.Invoke();
				_windowManager.CloseWindow(_identifier);
			}

			return true;
		}

		/// <summary>
		/// Flips IsMaximized alongside each window-manager call, so the flag tracks toggles rather
		/// than querying the window. Before a window exists nothing happens.
		/// </summary>
		public void MaximizeTapped(object sender, EventArgs e)
		{
			if (_identifier != null)
			{
				_windowManager.MaximizeWindow(this, _identifier);
				ViewModel.IsMaximized = !ViewModel.IsMaximized;
			}
		}

		/// <summary>
		/// When the sender is not a drag source, or its element is not a StyleButton, a null
		/// command is passed to UpdateActions.
		/// </summary>
		public void Handle_ItemDropRaised(object sender, global::WelreVan.Common.EventArgs<DropItemData> e)
		{
			var dragView = sender as IDragSourceView;
			var styleButton = (object)dragView?.Element as StyleButton;
			this.ViewModel.UpdateActions(e.Value, styleButton?.Command);
		}

		/// <summary>
		/// LastOrDefault yields null for an empty action list, and that null is passed to ScrollTo.
		/// </summary>
		private void ViewModel_ScrollToEnd(object sender, EventArgs e)
		{
			this.ActionsListView.ScrollTo(this.ViewModel.Actions.LastOrDefault(), ScrollToPosition.End, true);
		}

		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => this.IsVisible && this.IsEnabled);
		}

		public List<FieldCommand> VoiceCommands
		{
			get
			{
				// Captured once when the list is built. Cancel calls this page's Close directly,
				// so position is persisted as with any other close.
				var vm = ViewModel;
				return new FieldCommand[]
				{
					new FieldCommand("Edit Command Name", o => { this.NameElement.Focus(); }),
					new FieldCommand("add text", o => { vm.AddTextActionCommand.Execute(null); }),
					new FieldCommand("add key", o => { vm.AddKeyPressActionCommand.Execute(null); }),
					new FieldCommand("add wait", o => { vm.AddWaitActionCommand.Execute(null); }),
					new FieldCommand("add mouse", o => { vm.AddMouseActionCommand.Execute(null); }),
					new FieldCommand("add window", o => { vm.AddWindowActionCommand.Execute(null); }),
					new FieldCommand("add command", o => { vm.AddBuiltInCommandActionCommand.Execute(null); }),
					new FieldCommand("add script", o => { vm.AddScriptActionCommand.Execute(null); }),
					new FieldCommand("(save | safe | ok | apply)", o => { vm.SaveCommand.Execute(null); }),
					new FieldCommand("(cancel | close window)", o => { Close(); }),
				}.ToList();
			}
		}
	}
}
