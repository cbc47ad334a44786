/*
 * Gives a window's process id and remote-app check, and a process name that takes no window. It
 * also creates a new communication channel.
 */
using MChannelA = WelreVan.VCC.Channels;

namespace DesktopDictation.DictationTarget
{
    public interface IFDConnectTestFactory
    {
        // GetProcessId
        uint GetProcessId(IAppWindow appWin);

        //GetProcessName
        string GetProcessName();

        // IsRemoteApp
        bool IsRemoteApp(IAppWindow appWin);

        // CommunicationChannel
        MChannelA.ICommunicationChannel CreateChannel();
    }
}
