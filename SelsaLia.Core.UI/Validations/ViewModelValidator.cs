/*
 * A FluentValidation base limited to BaseViewModel subclasses. Its Validate override passes the
 * context straight to the base.
 */
using SelsaLia.Core.UI.ViewModel;
using FluentValidation;
using FluentValidation.Results;

namespace SelsaLia.Core.UI.Validations
{
    public abstract class ViewModelValidator<T> : AbstractValidator<T> where T : BaseViewModel
    {
        public override ValidationResult Validate(ValidationContext<T> context)
        {
            return base.Validate(context);
        }
    }
}
