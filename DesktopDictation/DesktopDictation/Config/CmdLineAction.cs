/*
 * Lists sixteen action names in mixed lower and Pascal case; none comes first, so it has value
 * zero and is the enum's default.
 */
namespace DesktopDictation.Config
{
    public enum CmdLineAction
    {
        none,
        ssogui,
        signin,
        signout,
        quit,
        nogui,
        ssouser,
        DisableAutoLogin,
        HideUIOnStartup,
        ShowPillAfterLogin,
        FDLaunch,
        AppSettingsJson,
        Time2FileName,
        RunningInPortableMode,
        SkipSettingsDownload,
        NoSplash

    }
}
