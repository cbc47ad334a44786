namespace SelsaLia.Core.UI
{
    /// <summary>
    /// The native view a drag starts from, with the Forms element it stands for.
    /// </summary>
    public interface IDragSourceView
    {
        Xamarin.Forms.Element Element { get; }
    }
}
