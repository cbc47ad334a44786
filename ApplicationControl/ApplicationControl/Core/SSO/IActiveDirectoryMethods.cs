/*
 * Validates user credentials and changes passwords, reporting the outcome as an
 * ActiveDirectoryResultValue plus an error message.
 */
namespace ApplicationControl.Core.SSO
{
    /// <summary>
    /// Success, UserDoesNotExist and ConnectionFailure alias OK, NotFound and
    /// ServerConnectException, so each pair compares equal.
    /// </summary>
    public enum ActiveDirectoryResultValue
    {
        OK = 0,
        NotFound = 1,
        AuthFailed = 2,
        PolicyError = 3,
        NoPermission = 4,
        UnknownError = 5,
        ServerConnectException = 6,
        Success = OK,
        UserDoesNotExist = NotFound,
        ConnectionFailure = ServerConnectException
    }

    public interface IActiveDirectoryMethods
    {
        bool ValidateCredentials(string sUserName, string sPassword);
        ActiveDirectoryResultValue SetUserPassword(string userName, string password, string newPassword, out string errMessage);
    }
}
