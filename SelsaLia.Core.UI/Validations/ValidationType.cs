namespace SelsaLia.Core.UI.Validations
{
    /// <summary>
    /// Severity of a validation failure; a failure without a state counts as an Error.
    /// </summary>
    public enum ValidationType
    {
        Error,
        Warning
    }
}
