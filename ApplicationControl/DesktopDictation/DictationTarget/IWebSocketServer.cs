/*
 * WebSocket server that starts and reports whether a window's session is ready. It sends message
 * dictionaries to a session keyed by process id and, by default, waits for a reply dictionary. Its
 * events report a session connecting with its client version, a session closing, and an incoming
 * message.
 */
using System;
using System.Collections.Generic;

namespace DesktopDictation.DictationTarget
{
    public interface IWebSocketServer
    {
        bool IsReady(ApplicationInterfaceLib.Core.AppWindowData appWin);


        bool Start();


        Dictionary<string, object> SendMessage(IntPtr procId, Dictionary<string, object> msg, bool waitForResponse = true);


        event SessionConnectedEventHandler SessionConnected;
        event SessionClosedEventHandler SessionClosed;
        event MessageReceivedEventHandler MessageReceived;
    }

    public delegate void SessionConnectedEventHandler(IntPtr procId, string clientVersion);
    public delegate void SessionClosedEventHandler(IntPtr procId);
    public delegate void MessageReceivedEventHandler(IntPtr procId, Dictionary<string, object> messageObject);
}
