// Stand-in for speech-engine classes that Interop.AnyModalCaptureCLR's interfaces name and the tree does not hold:
// the local-storage action. (The recognizer is in Recognizer.cs, the user manager in UserManager.cs.)
using System;

namespace Interop.AnyModalCaptureCLR
{
    public partial class LocalStorageAction
    {
    }
}
