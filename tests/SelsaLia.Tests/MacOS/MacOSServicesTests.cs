using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Remote;
using ApplicationInterfaceLib.Core;
using Autofac;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using DesktopDictation.RemoteContract;
using Interop.AnyModalCaptureCLR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteContract;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.Config;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using Configuration.Core;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.Lib.TextControls;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Service;
using Xunit;

namespace SelsaLia.Tests.MacOS
{
    /// <summary>
    /// The macOS services of SelsaLia.macOS.Lib against the host stand-ins (Xamarin.Mac, the system-library
    /// stand-in, Fleck). They share the static host (event taps, accessibility, pasteboard,
    /// settings, common resources), so they run one at a time.
    /// </summary>
    [Collection("settings")]
    public class MacOSServicesTests
    {
        const string AppServices = "/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices";

        // The system-library stand-in's scene: another application whose text area has the focus.
        [DllImport(AppServices)] static extern void MacStandIn_FocusTextField(string appName, string text);
        [DllImport(AppServices)] static extern void MacStandIn_CloseTextField();

        static void MarkUiThread()
        {
            if (!UiThreadUtil.IsMainUiThreadSet())
                UiThreadUtil.SetMainUiThread();
        }

        [Fact]
        public void DictatedTextIsInsertedIntoTheFocusedField()
        {
            MarkUiThread();
            var ax = new AccessibilityService();
            Assert.True(ax.IsEnabled());
            MacStandIn_FocusTextField("TextEdit", "Dear ");
            try
            {
                IntPtr field = ax.GetFocusedUIElement(ax.GetFocusedApplication());
                Assert.NotEqual(IntPtr.Zero, field);

                var control = new MacOSTextControl(new AppWindow(field, ax), null, null, null, ax, new MacClipboard(), new MacKeyboard());
                control.InsertText("Doctor Smith,");

                Assert.Equal("Dear Doctor Smith,", ax.GetText(field).ToString());
                Assert.Equal(18, ax.GetSelectedTextRange(field).Location);
            }
            finally
            {
                MacStandIn_CloseTextField();
            }
        }

        [Fact]
        public void ClipboardKeepsTextAndRtf()
        {
            var clipboard = new MacClipboard();

            clipboard.SetText("blood pressure 120/80", TextDataFormat.Text);
            Assert.Equal("blood pressure 120/80", clipboard.GetText(TextDataFormat.Text));

            string rtf = @"{\rtf1\ansi{\fonttbl\f0 Helvetica;}\f0 Patient is {\b stable}.}";
            clipboard.SetText(rtf, TextDataFormat.Rtf);
            Assert.Equal(rtf, clipboard.GetText(TextDataFormat.Rtf));
            Assert.Equal("Patient is stable.", new RtfConverter().ToPlainText(clipboard.GetText(TextDataFormat.Rtf)));
        }

        [Fact]
        public void BrowserFieldReceivesInsertedText()
        {
            // The browser: a process named as Chrome's on macOS, whose extension connects with its pid.
            string dir = Path.Combine(TestPaths.Root, "browser");
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "Google Chrome");
            File.Copy("/bin/sleep", exe, true);
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            using var browser = Process.Start(exe, "60");

            var server = new FDWebSocketServer();
            var before = Listening();
            Assert.True(server.Start());
            int port = Listening().Except(before).Single();
            var inserted = new TaskCompletionSource<(string ControlId, string Text)>();
            using var extension = new ClientWebSocket();
            try
            {
                extension.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/?pid={browser.Id}&debug"), CancellationToken.None).Wait(5000);
                // The extension (its address holds a flag without a value) answers each request, one answer
                // with a nested object and a number past Int32; the focused field is "note-body" in tab 7.
                _ = Task.Run(async () =>
                {
                    var buffer = new byte[65536];
                    while (extension.State == WebSocketState.Open)
                    {
                        var received = await extension.ReceiveAsync(buffer, CancellationToken.None);
                        if (received.MessageType == WebSocketMessageType.Close)
                            break;
                        var request = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                        object result = (string)request["msg"] switch
                        {
                            "GetFocusedControlId" => new { success = true, focusedControlId = "note-body", isOncoEMR = true, frame = new { x = 1 }, sent = 3000000000L },
                            "GetTabId" => new { tabId = "7" },
                            "InsertText" => new { success = true },
                            _ => new { success = true },
                        };
                        if ((string)request["msg"] == "InsertText")
                            inserted.TrySetResult(((string)request["controlId"], (string)request["text"]));
                        string reply = JsonConvert.SerializeObject(new { msg = (string)request["msg"], id = (string)request["id"], result });
                        await extension.SendAsync(Encoding.UTF8.GetBytes(reply), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                });

                var browserWindow = Fake.Create<IAppWindow>(out var windowFake);
                windowFake.Answers["IsValid"] = a => true;
                windowFake.Answers["GetProcessId"] = a => (uint)browser.Id;
                windowFake.Answers["get_WindowHandle"] = a => (nint)0x51;
                windowFake.Answers["get_AppWindowData"] = a => new AppWindowData((IntPtr)0x51, (uint)browser.Id, "Google Chrome", "AXWebArea", "Chart", (IntPtr)0x50);
                WaitUntil(() => server.IsReady(browserWindow.AppWindowData));

                // As ApplicationTextFieldFactory makes it for a browser window.
                ITextControl field = TextControlWebSocket.GetInstance(browserWindow, server, new MacKeyboard(), new KeySender());
                Assert.NotNull(field);
                field.InsertText("Lungs are clear.");

                Assert.True(inserted.Task.Wait(10000));
                Assert.Equal(("note-body", "Lungs are clear."), inserted.Task.Result);
                // On this page a selection is deleted by a keystroke, which needs the browser window in focus.
                Assert.Throws<NotSupportedException>(() => field.DeleteSelection());
            }
            finally
            {
                server.Dispose();
                browser.Kill();
            }
        }

        [Fact]
        public void AdminConsoleRequestReachesTheListener()
        {
            int port = FreePort();
            AppSettings.Set(SettingKeys.AdminConsoleHttpPort, port.ToString());
            var dialogs = new List<DialogRequest>();
            Notification.NotificationDisplay = Fake.Create<INotificationDisplay>(out var display);
            display.Answers[nameof(INotificationDisplay.ShowDialog)] = a => { lock (dialogs) dialogs.Add((DialogRequest)a[0]); return default(DialogResult); };

            var logins = new List<LoginAttempt>();
            var login = Fake.Create<ImpersonatorLogin>(out var loginFake);
            loginFake.Answers[nameof(ImpersonatorLogin.Login)] = a => { lock (logins) logins.Add((LoginAttempt)a[0]); return null; };
            var connection = AmccFactories.ServerConnectionFactory.constructServerConnection("file:///nonexistent", "admin", "secret", "clinic");
            var session = new UserSessionDetails { IsAdmin = true, LoginName = "admin", ServerConnection = connection, SpeakerOid = ObjectId.construct("1.2.3.1") };

            var settings = Fake.Create<IUserSettings>(out var settingsFake);
            settingsFake.Answers["get_speakerId"] = a => "1.2.3.1";
            var account = Fake.Create<IUserAccount>(out var accountFake);
            accountFake.Answers["get_objectId"] = a => ObjectId.construct("1.2.3");
            var accounts = Fake.Create<IUserAccountProvider>(out var accountsFake);
            accountsFake.Answers[nameof(IUserAccountProvider.GetUserAccountFor)] = a => account;

            var listener = new AdminConsoleListener(new HttpServerAdminConsole(), login, session, null, null, null, null, null, null, Fake.Create<ICdsFactory>(out _));
            listener.UserAccountProvider = accounts;
            MarkUiThread();
            // Settings of an admin arrive: the listener starts the admin console server.
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, settings));
            try
            {
                using var http = new HttpClient();
                Assert.Equal(HttpStatusCode.OK, http.GetAsync($"http://127.0.0.1:{port}/?id=1.2.3.7&setting=dictionary").Result.StatusCode);
                WaitUntil(() => { lock (logins) return logins.Count == 1; });
                Assert.Equal("1.2.3.7", logins[0].SpeakerOid.ToString());
                Assert.Equal(LoginOrigin.Remote, logins[0].Origin);

                // Without an id the request is refused with the failed-settings dialog.
                http.GetAsync($"http://127.0.0.1:{port}/?setting=options").Wait();
                WaitUntil(() => { lock (dialogs) return dialogs.Count == 1; });
                Assert.Equal(Localization.Get("Login.FailedToLoadImpersonatedSettings"), dialogs[0].Message);
                Assert.Single(logins);
            }
            finally
            {
                session.IsAdmin = false;
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
                Notification.NotificationDisplay = null;
            }
        }

        [Fact]
        public void KeyEventThroughTheEventTapRaisesTheHotKey()
        {
            // As the program's Main does first: this thread is the main thread, so the taps' run
            // loops run on threads of their own.
            NSApplication.Init();
            var previous = AppContainer.Container;
            var manager = new MacOSHotKeyManager();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(manager).As<IHotKeyManager>();
            AppContainer.Container = builder.Build();
            var pressed = new TaskCompletionSource<VirtualKey>();
            manager.HotKeyDown += args => pressed.TrySetResult(args.VirtualKey);
            try
            {
                var hotKey = manager.RegisterHotKey(new VirtualKey(FdKey.F5 | FdKey.ShiftModifier), "record");

                // Shift+F6 is no hot key; Shift+F5 is.
                new MacKeyboard().SendKeys(FdKey.F6 | FdKey.ShiftModifier);
                new MacKeyboard().SendKeys(FdKey.F5 | FdKey.ShiftModifier);

                Assert.True(pressed.Task.Wait(5000));
                Assert.Equal(FdKey.F5, pressed.Task.Result.KeyWithoutModifiers);
                manager.UnregisterHotKey(hotKey.Id);
            }
            finally
            {
                manager.UnregisterAllHotKeys();
                AppContainer.Container = previous;
            }
        }

        [Fact]
        public void KeyboardMapsKeyCodesToKeysAndBack()
        {
            Assert.Equal(NSKey.F5, MacKeyboard.FdKeyHexMapping[FdKey.F5]);
            Assert.Equal(NSKey.Return, MacKeyboard.FdKeyHexMapping[FdKey.Enter]);
            Assert.Equal(FdKey.A, MacKeyboard.HexFdKeyMapping[NSKey.A]);
            Assert.Equal(FdKey.CapsLock, MacKeyboard.HexFdKeyMapping[NSKey.CapsLock]);
            foreach (var key in MacKeyboard.FdKeyHexMapping)
                Assert.Equal(key.Value, MacKeyboard.FdKeyHexMapping[MacKeyboard.HexFdKeyMapping[key.Value]]);
        }

        class PowerMic : SelsaLia.macOS.Lib.HID.NormenexPowerMicHandler
        {
            public void Report(uint flags) => RaiseButtonStateChanged(flags, new HidControl.HidInfo { Id = "1" });
        }

        [Fact]
        public void PowerMicFirstReportPressesOnlyTheHeldKey()
        {
            var mic = new PowerMic();
            var events = new List<(HidControl.HidButton, bool)>();
            mic.ButtonPressed += (s, e) => events.Add((e.Button, e.IsReleased));
            mic.Report(0x00040000);
            mic.Report(0);
            Assert.Equal(new[] { (HidControl.HidButton.MicrophoneRecord, false), (HidControl.HidButton.MicrophoneRecord, true) }, events);
        }

        static HashSet<int> Listening() =>
            IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Where(e => e.Port >= 2020 && e.Port <= 2048).Select(e => e.Port).ToHashSet();

        static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitUntil(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>A built-in command sent from the remote session's helper, over the loopback channel.</summary>
    [Collection("loopback 13001")]
    public class MacRemoteCommandTests
    {
        class HelperApplicationControl : IApplicationControl
        {
            public RemoteAppData GetCurrentApp() => new RemoteAppData { ApplicationType = "ApplicationInterfaceLib.Core.IApplicationTextField" };
            public void SaveCorrectionApp() { }
            public void ClearCorrectionApp() { }
            public string GetServerVersion() => "11.0";
            public bool IsClientCompatible(string clientVersion) => true;
            public void ClientClose() { }
            public void SetScriptedApplicationHandlers(string scriptedAppHandlersJson) { }
            public void ProcessScriptResult(string fieldId, string resultDetailJson) { }
            public bool IsMonitoringEmr() => false;
            public EmrUserData GetEmrUser() => null;
            public EmrPatientData GetEmrPatient() => null;
            public void SetProcessNameToScanForWindowMessageSupport(string processName) { }
            public FDScriptingContract.ApplicationState.TargetApplicationState TargetApplicationState => null;
        }

        class HelperConfigSystem : IConfigSystem
        {
            public string GetConfigGroupNames() => "";
            public void SetServerConfig(System.Xml.XmlDocument serverConfigXml) { }
            public void SetFDClientConfigs(Dictionary<string, string> fdClientConfigs) { }
            public string GetMachineName() => "remote-host";
        }

        [Fact]
        public void BuiltInCommandFromTheRemoteSessionRuns()
        {
            var helper = new ServiceChannel(new TCPServer(), 5000, 5000);
            helper.AddService(new HelperApplicationControl());
            helper.AddService(new HelperConfigSystem());
            var connector = Fake.Create<IFDConnectTestFactory>(out var connectorFake);
            connectorFake.Answers[nameof(IFDConnectTestFactory.IsRemoteApp)] = a => true;
            connectorFake.Answers[nameof(IFDConnectTestFactory.GetProcessId)] = a => 9101u;
            connectorFake.Answers[nameof(IFDConnectTestFactory.GetProcessName)] = a => "fdconnect";
            connectorFake.Answers[nameof(IFDConnectTestFactory.CreateChannel)] = a => new TCPClient();
            var previous = RemoteAppManager.LocalConnectorFactory;
            RemoteAppManager.LocalConnectorFactory = connector;

            var manager = new RemoteAppManager(null, Fake.Create<IEnvironmentExt>(out _), null);
            var executor = new Mac_ClientBuiltInCommandExecutor(null, null, null, null, null, null, manager, null);
            var shown = new ManualResetEventSlim();
            executor.ShowDictionary += (s, e) => shown.Set();
            var remoteWindow = Fake.Create<IAppWindow>(out var windowFake);
            windowFake.Answers["GetTopWindowHandle"] = a => (nint)0x9101;
            try
            {
                // The helper listens first; then the manager opens its channel to it for the window.
                var listening = Task.Run(helper.OpenChannel);
                var end = DateTime.UtcNow.AddSeconds(10);
                while (!IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == 13001) && DateTime.UtcNow < end)
                    Thread.Sleep(20);
                Assert.NotNull(manager.GetInstance(remoteWindow));
                Assert.True(listening.Wait(TimeSpan.FromSeconds(10)));

                helper.CreateProxy<IEvents>().ExecuteBuiltInCommand(SelsaLia.Core.BuiltInCommands.Client_BuiltInCommandExecutor.ShowDictionaryId, "");

                Assert.True(shown.Wait(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                helper.CloseChannel();
                RemoteAppManager.LocalConnectorFactory = previous;
            }
        }
    }
}
