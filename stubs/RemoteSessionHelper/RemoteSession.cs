// Stand-in for the helper's session services: what the program asks of the session over its client
// channel (the helper's version, the current application with its signed-on user, the machine name,
// and the application's text field, served by the project's ApplicationTextField) and over its
// single sign-on channel (the signed-on user); it raises the program's events (IEvents,
// IRecorderEvents) as the session's helper does. Each virtual channel the driver stand-in connects is
// served with the project's own ServiceChannel or SimpleMsgRuntime.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using DesktopDictation.RemoteContract;
using FDScriptingContract.ApplicationState;
using RemoteContract;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.Service;
using WelreVan.VCC.Service.MessageDispatcher;

namespace RemoteSessionHelper
{
    public class RemoteSession : IApplicationControl, IConfigSystem
    {
        /// <summary>Channel numbers of the driver (WelreVan.VCC.Channels's VdmClientEntryWrapper.ChannelEnum).</summary>
        const int ClientChannel = 1;
        const int SsoChannel = 2;

        /// <summary>Milliseconds a call to the program waits for its result, and to answer one of its calls.</summary>
        const int ResultTimeoutMs = 5000;
        const int RespondTimeoutMs = 5000;

        readonly string _application;
        readonly string _user;
        readonly ApplicationTextField _field;
        IEvents _events;
        IRecorderEvents _recorderEvents;

        public RemoteSession(string application, string user, string text)
        {
            _application = application;
            _user = user;
            _field = new ApplicationTextField(new SessionField(text), new SessionWindow(application), null, null, null, null, new DictationTextProcessing());
        }

        public void Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "channel" }.Start();
                }
            }) { IsBackground = true, Name = "listener" }.Start();
        }

        /// <summary>Sends a built-in command to the program over the client channel last connected.</summary>
        public void SendBuiltInCommand(string commandId, string commandParameter)
        {
            var events = _events;
            if (events == null)
            {
                Console.WriteLine("no program connected");
                return;
            }
            try
            {
                events.ExecuteBuiltInCommand(commandId, commandParameter);
                Console.WriteLine("command sent: " + commandId);
            }
            catch (Exception e)
            {
                Console.WriteLine($"command {commandId} failed: {e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>
        /// Raises the program's event NAME (a member of IEvents or IRecorderEvents) over the client
        /// channel last connected, with the arguments EventArguments reads from the text.
        /// </summary>
        public void RaiseEvent(string name, string arguments)
        {
            MethodInfo member = typeof(IEvents).GetMethod(name) ?? typeof(IRecorderEvents).GetMethod(name);
            if (member == null)
            {
                Console.WriteLine("unknown event: " + name);
                return;
            }
            object events = member.DeclaringType == typeof(IEvents) ? _events : _recorderEvents;
            if (events == null)
            {
                Console.WriteLine("no program connected");
                return;
            }
            try
            {
                member.Invoke(events, EventArguments.Read(arguments, member.GetParameters()));
                Console.WriteLine("event sent: " + name);
            }
            catch (Exception e)
            {
                e = (e as TargetInvocationException)?.InnerException ?? e;
                Console.WriteLine($"event {name} failed: {e.GetType().Name}: {e.Message}");
            }
        }

        /// <summary>Reads the driver's hello (channel, process id, packet size) and serves the channel.</summary>
        void Serve(TcpClient client)
        {
            var hello = new byte[12];
            try
            {
                client.GetStream().ReadExactly(hello);
            }
            catch (Exception)
            {
                client.Close();
                return;
            }
            var end = new VirtualChannelEnd(client, BinaryPrimitives.ReadInt32LittleEndian(hello),
                BinaryPrimitives.ReadUInt32LittleEndian(hello.AsSpan(4)), BinaryPrimitives.ReadInt32LittleEndian(hello.AsSpan(8)));
            string name = $"channel {end.Channel} of process {end.ID}";
            try
            {
                if (end.Channel == ClientChannel)
                {
                    var service = new ServiceChannel(end, ResultTimeoutMs, RespondTimeoutMs);
                    service.AddService(this);
                    service.AddService(_field);
                    var events = service.CreateProxy<IEvents>();
                    var recorderEvents = service.CreateProxy<IRecorderEvents>();
                    service.ChannelDisconnected += (s, e) =>
                    {
                        Interlocked.CompareExchange(ref _events, null, events);
                        Interlocked.CompareExchange(ref _recorderEvents, null, recorderEvents);
                        Console.WriteLine("program disconnected: " + name);
                    };
                    service.OpenChannel();
                    _events = events;
                    _recorderEvents = recorderEvents;
                }
                else if (end.Channel == SsoChannel)
                {
                    var sso = new SimpleMsgRuntime();
                    sso.MsgDispatch = data => ReceiveSso(sso, Dispatcher.DataToString(data));
                    sso.ChannelDisconnected += (s, e) => Console.WriteLine("program disconnected: " + name);
                    sso.StartRuntime(end);
                }
                else
                {
                    Console.WriteLine("not served: " + name);
                    end.Close();
                    return;
                }
                Console.WriteLine("program connected: " + name);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{name} failed: {e.GetType().Name}: {e.Message}");
                end.Close();
            }
        }

        /// <summary>
        /// "?SSOUSER?" asks for the signed-on user, answered as "user|application|name|key"; anything
        /// else is the program's own user ("!LOGOFF!" when it has none).
        /// </summary>
        void ReceiveSso(SimpleMsgRuntime sso, string message)
        {
            if (message == "?SSOUSER?")
            {
                sso.Send(Dispatcher.StringToData($"{_user}|{_application}||"));
            }
            else
            {
                Console.WriteLine("program user: " + (message == "!LOGOFF!" ? "(signed out)" : message));
            }
        }

        #region IApplicationControl

        public RemoteAppData GetCurrentApp()
        {
            return new RemoteAppData { ApplicationType = typeof(IApplicationTextField).FullName, UserId = _user, Application = _application };
        }

        public string GetServerVersion() => typeof(RemoteSession).Assembly.GetName().Version.ToString();

        /// <summary>Any client whose version can be read.</summary>
        public bool IsClientCompatible(string clientVersion) => Version.TryParse(clientVersion, out _);

        public void ClientClose() => throw new NotSupportedException();
        public void SaveCorrectionApp() => throw new NotSupportedException();
        public void ClearCorrectionApp() => throw new NotSupportedException();
        public void SetScriptedApplicationHandlers(string scriptedAppHandlersJson) => throw new NotSupportedException();
        public void ProcessScriptResult(string fieldId, string resultDetailJson) => throw new NotSupportedException();
        public bool IsMonitoringEmr() => throw new NotSupportedException();
        public EmrUserData GetEmrUser() => throw new NotSupportedException();
        public EmrPatientData GetEmrPatient() => throw new NotSupportedException();
        public void SetProcessNameToScanForWindowMessageSupport(string processName) => throw new NotSupportedException();
        public TargetApplicationState TargetApplicationState => throw new NotSupportedException();

        #endregion

        #region IConfigSystem

        public string GetMachineName() => Environment.MachineName;

        public string GetConfigGroupNames() => throw new NotSupportedException();
        public void SetServerConfig(XmlDocument serverConfigXml) => throw new NotSupportedException();
        public void SetFDClientConfigs(Dictionary<string, string> fdClientConfigs) => throw new NotSupportedException();

        #endregion
    }
}
