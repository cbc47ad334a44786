/*
 * Declares a recognizer, hidden from COM, that holds a UserManager and compares two strings with
 * isTrivialVariation.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(false)]
    public interface IClientSideRecognizer : IRefObject, IDisposable
    {
        UserManager userManager { set; get; }

        bool isTrivialVariation(string arg1, string arg2);
    }
}
