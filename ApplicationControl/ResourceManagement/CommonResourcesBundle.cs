using Interop.AnyModalCaptureCLR;

namespace ResourceManagement
{
    /// <summary>
    /// The signed-in user's engine objects, shared by CommonResourceProvider. Each one is null
    /// while it is not available, for example before sign-in.
    /// </summary>
    public class CommonResourcesBundle
    {
        public CommonResourcesBundle(IAsyncRecognizer asyncRecognizer, IUserManager userManager, IUserSettings userSettings)
        {
            AsyncRecognizer = asyncRecognizer;
            UserManager = userManager;
            UserSettings = userSettings;
        }

        public IAsyncRecognizer AsyncRecognizer { get; }

        public IUserManager UserManager { get; }

        public IUserSettings UserSettings { get; }
    }
}
