/*
 * Contract for logging in and out, checking whether a speaker is admin, and signalling
 * LoginComplete.
 */
using System;

namespace SelsaLia.Core.Profiles
{
    public interface ImpersonatorLogin
    {
        bool IsLoggedUserAdmin(Interop.AnyModalCaptureCLR.IObjectId speakerId);
        void Login(LoginAttempt args);
        void Logout();
        event EventHandler LoginComplete;
    }
}
