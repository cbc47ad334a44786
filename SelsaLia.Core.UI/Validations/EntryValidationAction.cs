/*
 * Validates one bound property of a view against its BaseViewModel and shows the outcome as a
 * ValidationEffect on the view. IsValid, ErrorMessage and Type are filled from the view model's
 * result, and a new effect carrying them is attached only when validation failed.
 */
using System.Linq;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Validations
{
    public class EntryValidationAction : ValidationAction
    {
        public void Invoke(View sender)
        {
            if (sender == null)
            {
                return;
            }

            var viewModel = sender.BindingContext as ViewModel.BaseViewModel;

            if (viewModel != null)
            {
                var result = viewModel.ValidateProperty(PropertyName);

                // Severity defaults to Error. Only the first failure's CustomState, when it is
                // set, overrides it.
                Type = ValidationType.Error;

                var validationFailure = result.Errors.FirstOrDefault();

                if (validationFailure?.CustomState != null)
                {
                    Type = (ValidationType)validationFailure.CustomState;
                }

                IsValid = result.IsValid;

                // Every failure message is kept, one per line; for example, the failures
                // "Required" and "Too long" become two lines.
                ErrorMessage = string.Join("\n", result.Errors.Select(x => x.ErrorMessage));
            }
            else
            {
                // A view whose context is not a BaseViewModel counts as valid, so no effect is
                // added for it.
                IsValid = true;
                ErrorMessage = string.Empty;
            }

            var results = sender.Effects.Where(x => x is ValidationEffect);
            if (results != null && results.Count() > 0)
            {
                for (int i = 0; i < results.Count(); i++)
                {
                    sender.Effects.Remove(results.ElementAt(i));
                }
            }

            if (!IsValid)
            {
                sender.Effects.Add(new ValidationEffect()
                {
                    Type = Type,
                    ValidationMessage = ErrorMessage,
                    AdditionalRightMargin = ValidationBehavior.GetAdditionalRightMarginProperty(sender),
                    CenterIcon = ValidationBehavior.GetCenterIconProperty(sender)
                });
            }
        }
    }
}
