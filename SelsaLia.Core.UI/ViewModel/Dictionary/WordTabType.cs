namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    /// <summary>
    /// The word editor's pronunciation tabs: from the written form, from the spoken form, or from
    /// the user's own recording.
    /// </summary>
    public enum WordTabType
    {
        Written,
        Spoken,
        Voice,
    }
}
