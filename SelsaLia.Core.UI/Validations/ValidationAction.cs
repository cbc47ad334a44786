/*
 * Carries the property name to check and the outcome of one validation run.
 */
namespace SelsaLia.Core.UI.Validations
{
    public abstract class ValidationAction
    {
        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public string PropertyName { get; set; }

        public ValidationType Type { get; set; }
    }
}
