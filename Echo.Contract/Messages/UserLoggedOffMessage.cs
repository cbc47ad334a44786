namespace Echo.Contract.Messages
{
    /// <summary>
    /// The signed-in user logged off or was replaced by another user.
    /// </summary>
    public class UserLoggedOffMessage
    {
    }
}
