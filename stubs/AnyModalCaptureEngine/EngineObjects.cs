// Stand-in for speech-engine classes that part 012's interfaces name and the tree does not hold:
// the recognizer and the local-storage action. A later step gives them behaviour. (The user manager
// is in UserManager.cs.)
using System;

namespace Interop.AnyModalCaptureCLR
{
    public partial class AsyncRecognizer : IRefObject
    {
        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public partial class LocalStorageAction
    {
    }
}
