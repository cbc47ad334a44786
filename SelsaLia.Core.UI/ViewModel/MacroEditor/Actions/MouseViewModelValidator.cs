/*
 * Validator for MouseViewModel that declares no rules of its own.
 */
using SelsaLia.Core.UI.Validations;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
	public class MouseViewModelvalidator : ViewModelValidator<MouseViewModel>
	{
		public MouseViewModelvalidator()
		{
		}
	}
}
