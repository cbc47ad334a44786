/*
 * Exposes a form's window handle and its wrapped object as type T.
 */
using System;

namespace ApplicationControl.Core.UI
{
    public interface IFluencyForm
    {
        IntPtr Handle { get; }
        T GetWrappedInstanceAs<T>() where T : class;
    }
}
