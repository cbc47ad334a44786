/*
 * Hosts the editing page for a macro group, binding it to the supplied view model and exposing a
 * fixed set of spoken commands. The commands move focus to the name or hint fields, or run the
 * view model's save and close commands.
 */
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
	public partial class MacroGroupView : ContentPage, IVoiceActivated
	{
		public MacroGroupView(MacroGroupViewModel vm)
		{
			InitializeComponent();
			BindingContext = vm;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

		}

		public void Handle_CancelButtonClicked(object sender, EventArgs e) { }

		public void Handle_SendButtonClicked(object sender, EventArgs e) { }

		public FieldManagerGeneric GetFieldManagerGeneric(IRecordingControl recordingControl, DictationResultManager dictationResultManager)
		{
			// The activity check is passed as a delegate, so visibility and enabled state are read
			// each time the manager asks rather than captured when the manager is built.
			return new FieldManagerGeneric(recordingControl, dictationResultManager, () => this.IsVisible && this.IsEnabled);
		}

		public List<FieldCommand> VoiceCommands
		{
			get
			{
				// The view model is read once when the list is built, so the save and cancel
				// lambdas act on whichever context was bound at that moment, not on one assigned
				// later.
				var vm = BindingContext as MacroGroupViewModel;
				return new FieldCommand[]
				{
					new FieldCommand("Edit Group Name", o => { this.NameElement.Focus(); }),
					new FieldCommand("Edit Hint", o => { this.HintTextBox.Focus(); }),
					new FieldCommand("(save | safe | ok | apply)", o => { vm.SaveCommand.Execute(null); }),
					new FieldCommand("(cancel | close window)", o => { vm.ClosePage.Execute(null); }),
				}.ToList();
			}
		}
	}
}
