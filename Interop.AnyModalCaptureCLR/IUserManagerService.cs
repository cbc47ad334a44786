/*
 * Works with user accounts through IObjectId values: it looks up ids, serial numbers and accounts,
 * checks whether a password was used, resets passwords, finds the default user manager and saves
 * accounts, which returns an IObjectId.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("C53ACDFE-6F75-4481-B4EE-A725149A708B")]
    public interface IUserManagerService : IRefObject, IDisposable
    {
        string serviceVersion { get; }
        IObjectId getObjectId(IObjectId arg1);
        string getSerialNumber(IObjectId arg1, int arg2);
        IUserAccount getUserAccountFor(IObjectId arg1, string arg2);
        IUserAccount getUserAccountForCurrentUserJSON();
        bool isPasswordUsed(IObjectId arg1, string arg2, int arg3);
        void resetPassword(IObjectId arg1, string arg2);
        IObjectId retrieveDefaultUserManager();
        IObjectId saveUserAccount(IObjectId arg1, IUserAccount arg2);
    }
}
