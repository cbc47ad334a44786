/*
 * Hosts a correction view model in a non-movable modal dialog and maps spoken phrases onto its
 * selection, word-adding, formatting, save and cancel actions. Show opens the window through the
 * window manager and keeps the returned id in windowIdentifier. Both Close overloads later use
 * that same id. OnAppearing hooks the view model's close request and focuses the text entry, so
 * the BindingContext must already be a CorrectionPageViewModel when the page appears.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CorrectionPage : ContentPage, IVoiceActivated, IClosablePage
	{
		private IWindowManager _windowManager;
		/// <summary>
		/// Null until Show opens a window; IsWindowAlive is asked about this id before opening or
		/// closing.
		/// </summary>
		string windowIdentifier;

		public CorrectionPage(IWindowManager windowManager)
		{
			InitializeComponent();
			_windowManager = windowManager;
		}

		private CorrectionPageViewModel ViewModel => BindingContext as CorrectionPageViewModel;

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Lets the view model end the dialog by raising ClosePageTriggered, which runs the
			// private Close handler below.
			ViewModel.ClosePageTriggered += Close;
			TextEntry.Focus();
		}
		public void Show()
		{
			// While the speech box page is present, its CanLoseFocus flag is cleared before the
			// dialog opens.
			if (SpeechBoxPage.SpeechBoxPresent)
			{
				SpeechBoxPage.CanLoseFocus = false;
			}
			// Guards against a second window: calling Show again while the first window is alive
			// does nothing.
			if (!_windowManager.IsWindowAlive(windowIdentifier))
			{
				var windowOptions = ModalWindowOptions.StandardDialog;
				windowOptions.Movable = false;
				// If the dialog stops being the key window, it is treated as a cancel and runs
				// CancelCommand.
				windowOptions.OnKeyWindowForfeit += (sender, e) => ViewModel.CancelCommand.Execute(null);
				windowIdentifier = _windowManager.ShowModalWindow(this, new Contracts.UI.WindowFrame() { Width = WidthRequest, Height = HeightRequest }, windowOptions);
			}
		}

		/// <summary>
		/// Satisfies IClosablePage and reports true whether or not a window was actually open.
		/// </summary>
		public bool Close()
		{
			if (_windowManager.IsWindowAlive(windowIdentifier))
			{
				_windowManager.CloseWindow(windowIdentifier);
			}
			return true;
		}

		/// <summary>
		/// Handler for the view model's ClosePageTriggered; the close is routed through
		/// UiThreadUtil.Invoke, and the window id is not checked first.
		/// </summary>
		private void Close(object sender, EventArgs eventArgs)
		{
			UiThreadUtil.Invoke(() =>
			{
				_windowManager.CloseWindow(windowIdentifier);
			});
		}

		private void OnTapped(object sender, EventArgs e)
		{
			Console.WriteLine("Tapped");
		}

		#region Voice
		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			// The visibility predicate is re-evaluated on each call, so commands apply only while
			// the page is visible and enabled. This page passes fuzzyThreshold 5, while the other
			// pages use the default.
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => IsVisible && IsEnabled, fuzzyThreshold: 5);
		}

		/// <summary>
		/// Rebuilt on every read and bound to the view model current at that moment. In each
		/// phrase, parentheses give alternatives and brackets give optional words. Spoken numbers
		/// are one-based but the indices are zero-based, so "select option three" calls
		/// SelectAlternative(2). Sound-alikes such as "to", "for" and "ate" map to 2, 4 and 8.
		/// Selection covers choices 1 to 19 and adding covers words 1 to 10.
		/// </summary>
		public List<FieldCommand> VoiceCommands
		{
			get
			{
				var vm = ViewModel;
				return new[] {
					new FieldCommand("(choose | select) [(option | choice)] (one | 1)", o => vm.SelectAlternative(0)),
					new FieldCommand("(choose | select) [(option | choice)] (two | 2 | to | too)", o => vm.SelectAlternative(1)),
					new FieldCommand("(choose | select) [(option | choice)] (three | 3)", o => vm.SelectAlternative(2)),
					new FieldCommand("(choose | select) [(option | choice)] (four | 4 | for)", o => vm.SelectAlternative(3)),
					new FieldCommand("(choose | select) [(option | choice)] (five | 5)", o => vm.SelectAlternative(4)),
					new FieldCommand("(choose | select) [(option | choice)] (six | 6)", o => vm.SelectAlternative(5)),
					new FieldCommand("(choose | select) [(option | choice)] (seven | 7)", o => vm.SelectAlternative(6)),
					new FieldCommand("(choose | select) [(option | choice)] (eight | 8 | ate)", o => vm.SelectAlternative(7)),
					new FieldCommand("(choose | select) [(option | choice)] (nine | 9)", o => vm.SelectAlternative(8)),
					new FieldCommand("(choose | select) [(option | choice)] (ten | 10)", o => vm.SelectAlternative(9)),
					new FieldCommand("(choose | select) [(option | choice)] (eleven | 11)", o => vm.SelectAlternative(10)),
					new FieldCommand("(choose | select) [(option | choice)] (twelve | 12)", o => vm.SelectAlternative(11)),
					new FieldCommand("(choose | select) [(option | choice)] (thirteen | 13)", o => vm.SelectAlternative(12)),
					new FieldCommand("(choose | select) [(option | choice)] (fourteen | 14)", o => vm.SelectAlternative(13)),
					new FieldCommand("(choose | select) [(option | choice)] (fifteen | 15)", o => vm.SelectAlternative(14)),
					new FieldCommand("(choose | select) [(option | choice)] (sixteen | 16)", o => vm.SelectAlternative(15)),
					new FieldCommand("(choose | select) [(option | choice)] (seventeen | 17)", o => vm.SelectAlternative(16)),
					new FieldCommand("(choose | select) [(option | choice)] (eighteen | 18)", o => vm.SelectAlternative(17)),
					new FieldCommand("(choose | select) [(option | choice)] (nineteen | 19)", o => vm.SelectAlternative(18)),

					new FieldCommand("add  (one | 1)", o => vm.CheckAddWord(0)),
					new FieldCommand("add (two | 2 | to | too)", o => vm.CheckAddWord(1)),
					new FieldCommand("add (three | 3)", o => vm.CheckAddWord(2)),
					new FieldCommand("add (four | 4 | for)", o => vm.CheckAddWord(3)),
					new FieldCommand("add (five | 5)", o => vm.CheckAddWord(4)),
					new FieldCommand("add (six | 6)", o => vm.CheckAddWord(5)),
					new FieldCommand("add (seven | 7)", o => vm.CheckAddWord(6)),
					new FieldCommand("add (eight | 8 | ate)", o => vm.CheckAddWord(7)),
					new FieldCommand("add (nine | 9)", o => vm.CheckAddWord(8)),
					new FieldCommand("add (ten | 10)", o => vm.CheckAddWord(9)),

					new FieldCommand("(uppercase | all caps) [that | this | it | text]", o => vm.UppercaseCommand.Execute(null)),
					new FieldCommand("(lowercase | no caps | uncapitalize) [that | this | it | text]", o => vm.LowercaseCommand.Execute(null)),
					new FieldCommand("(cap | capitalize) [that | this | it | text]", o => vm.CapitalizeCommand.Execute(null)),
					new FieldCommand("(hyphenate | -8) [that | this | it | text]", o => vm.HyphenateCommand.Execute(null)),
					new FieldCommand("(bold | boldface) [that | this | it | text]", o => vm.BoldCommand.Execute(null)),
					new FieldCommand("(italic | italicize) [that | this | it | text]", o => vm.ItalicCommand.Execute(null)),
					new FieldCommand("(underline | under line) [that | this | it | text]", o => vm.UnderlineCommand.Execute(null)),
					new FieldCommand("(save | safe | ok | apply)", o => vm.SaveCommand.Execute(null)),
					new FieldCommand("(cancel | close window)", o => vm.CancelCommand.Execute(null)),
				}.ToList();
			}
		}
		#endregion
	}
}
