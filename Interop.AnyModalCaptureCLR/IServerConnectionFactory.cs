/*
 * Builds an IServerConnection from endpoint, user name, password and account. The eight later
 * arguments default to null, and those C# defaults are compiled into each caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("A253BAE9-BA4C-4CFA-8499-B00ACD679B7E")]
    public interface IServerConnectionFactory
    {
        IServerConnection constructServerConnection(string baseEndpoint, string userName, string password, string account, string userNameForMedWeb = null, string passwordForMedWeb = null, string loginUrlForMedWeb = null, string cookieForMedWeb = null, string clientId = null, string clientSecret = null, string accessToken = null, string refreshToken = null);
    }
}
