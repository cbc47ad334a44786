namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A step a wizard can be told to take.
    /// </summary>
    public enum WizardNavAction
    {
        Next,
        Finish,
        Cancel,
        Back
    }
}
