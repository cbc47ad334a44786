namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A page or view with its own help topic.
    /// </summary>
    public interface IHelp
    {
        HelpTopicIds HelpTopicID { get; }
    }
}
