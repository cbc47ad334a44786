/*
 * Edits a text-snippet macro action, loaded either from an ActionText (its PlainText) or from a
 * legacy insert-text action. It exposes Text as the only validated property, which its validator
 * requires to be non-empty.
 */
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using ResourceManagement;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
	public class TextSnippetViewModel : BaseActionViewModel
	{
		private string _text;

		public TextSnippetViewModel() : this((ActionText)null)
		{
		}
		public TextSnippetViewModel(ActionText action)
		{
			if (action != null)
			{
				Text = action.PlainText;
				ParameterName = action.ParameterName;
				ParameterValue = action.ParameterValue;
			}
			// The Text setter marks the model dirty, so loading is followed by this reset.
			IsDirty = false;
		}

		public TextSnippetViewModel(ActionInsertText_Legacy action)
		{
			if (action != null)
			{
				Text = action.Text;
				ParameterName = action.ParameterName;
				ParameterValue = action.ParameterValue;
			}
			IsDirty = false;
		}


		/// <summary>
		/// Names the property that TextSnippetViewModelValidator checks.
		/// </summary>
		public static string[] ValidatedProperties => new[] { "Text" };

		public string Text
		{
			get { return _text; }
			set
			{
				if (_text == value)
					return;
				_text = value;
				NotifyPropertyChanged("Text");
				IsDirty = true;
			}
		}

		public override string[] GetValidatedProperties()
		{
			return ValidatedProperties;
		}

		public override object Clone()
		{
			// Copies from the current state rather than reloading from an action.
			return new TextSnippetViewModel() { Text = Text, ParameterName = ParameterName, ParameterValue = ParameterValue, AdvancedMode = AdvancedMode };
		}
	}

	public class TextSnippetViewModelValidator : ViewModelValidator<TextSnippetViewModel>
	{
		public TextSnippetViewModelValidator()
		{
			// FluentValidation's NotEmpty rejects null, empty and whitespace-only text.
			RuleFor(vm => vm.Text)
				.NotEmpty().WithMessage(Localization.Get("Macros.Actions.Text.Error.NoText"));
		}
	}
}
