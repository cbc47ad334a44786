namespace SelsaLia.Core.UI
{
    /// <summary>
    /// The tuple names exist only at compile time, so deconstruction goes by position, with
    /// username first.
    /// </summary>
    public interface IHelpCredentialsGenerator
    {
        (string username, string password) GenerateKeyPassword();
    }
}
