using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using ApplicationControl.Core;
using ApplicationControl.Core.ApplicationState;
using ApplicationControl.Core.Recording;
using Autofac;
using DesktopDictation.DictationTarget;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using SelsaLia.Tests.EngineStandIn;
using Xunit;

namespace SelsaLia.Tests.Start
{
    /// <summary>
    /// A remote-desktop viewer focused in the started program: its channels go through the driver
    /// stand-in (stubs/VdmClientEntry) to the helper stand-in (stubs/RemoteSessionHelper), started
    /// as a process of its own on a port of its own.
    /// </summary>
    public partial class StartTests
    {
        /// <summary>
        /// The process name as the monitor reports it; the waits below compare against it.
        /// </summary>
        const string Viewer = "Citrix Viewer";

        // The driver reads its port from the process environment.
        [DllImport("libc", EntryPoint = "setenv")] static extern int SetNativeEnvironment(string name, string value, int overwrite);

        /// <summary>A command group "Editing" with the command "undo that", whose step runs the built-in command UNDO.</summary>
        internal const string UndoThatGroup = "[[[{\"DisplayForm\":\"Editing\"},{\"Macros\":[[[{\"Guid\":\"9a4c3f1e-2b7d-4e58-8c61-5d0f2a9b7e34\"},{\"DisplayForm\":\"undo that\"}," +
                                     "{\"Action\":[{\"ClassFullName\":\"ApplicationInterfaceLib.Core.Macros.ActionBuiltInCommand\"},[{\"CommandId\":\"UNDO\"}]]}]]]}]]]";

        /// <summary>
        /// Resolved again on each access.
        /// </summary>
        static IApplicationTextFieldMonitor Monitor => AppContainer.Container.Resolve<IApplicationTextFieldMonitor>();

        [Fact]
        public void T10_WithoutTheHelperTheViewerKeepsItsLocalField()
        {
            // No helper listens on this port, so the driver cannot connect.
            int port = FreePort();
            using (var log = new LogWatch())
            {
                // A local ApplicationTextField, not a proxy to a remote one.
                FocusViewer(port, "Dear Dr. Smith,", () => Monitor.GetActiveApp() is ApplicationTextField field && field.AppWindowData.ProcessName == Viewer);

                // Channel 1 of the viewer's process, and the port chosen above.
                Assert.Contains(log.Messages, m => m.Contains($"channel 1 of process {Monitor.DictationAppWin.GetProcessId()} cannot reach the helper at 127.0.0.1:{port}"));
                // The viewer's own text is still what the program reads.
                Assert.Equal("Dear Dr. Smith,", Monitor.GetActiveApp().GetAllText());
            }
        }

        [Fact]
        public void T11_UtterancesArriveInTheHelpersFieldAndUndoRemovesTheLast()
        {
            var server = program.Server;
            using (var log = new LogWatch())
            using (var helper = new Helper("USER", SpeakerServer.LoginName, "History:"))
            {
                // Resolved before SignIn, so that the finally block signs out through the same
                // instance.
                var login = AppContainer.Container.Resolve<LoginManager>();
                program.SignIn();
                var recording = AppContainer.Container.Resolve<IRecordingControl>();
                try
                {
                    helper.Focus();
                    // The program has loaded the field (and its undo history) before anyone speaks.
                    StartedProgram.WaitFor(() => log.Messages.Any(m => m.StartsWith("FocusAppUpdated done") && m.Contains(Viewer)));
                    recording.ResumeRecordingForFieldGroup(RecordingGroup.All, "test");

                    server.Say("no acute distress");
                    // Each WaitForField checks the helper's latest printed field, not an earlier
                    // one.
                    helper.WaitForField("History:  No acute distress");
                    server.Say("patient is stable");
                    helper.WaitForField("History:  No acute distress patient is stable");
                    // Matches the "undo that" command of UndoThatGroup, whose step runs UNDO.
                    server.Say("undo that");
                    // Only the last utterance is removed.
                    helper.WaitForField("History:  No acute distress");
                }
                finally
                {
                    recording.PauseRecording("test");
                    login.Logout();
                }
            }
        }

        [Fact]
        public void T12_BuiltInCommandFromTheHelperRunsInTheProgram()
        {
            using (var helper = new Helper("USER", "alice", "Plan: rest"))
            {
                helper.Focus();

                // SELECT_ALL first, so that the uppercase covers the whole field.
                helper.Send("command SELECT_ALL");
                helper.Send("command UPPERCASE_SELECTION");

                helper.WaitForField("PLAN: REST");
                // The program answered the command once it had run it.
                StartedProgram.WaitFor(() => helper.Lines.Contains("command sent: UPPERCASE_SELECTION"));
            }
        }

        [Fact]
        public void T13_SsoUserTheHelperReportsReachesTheListener()
        {
            using (var log = new LogWatch())
            using (var helper = new Helper("USER", "bob", ""))
            {
                helper.Focus();

                // Once with the session's current application, once over the sign-on channel.
                StartedProgram.WaitFor(() => log.Messages.Contains("SSO user updated: user='bob' source=USER origin=DesktopDictationRemote")
                                             && log.Messages.Contains("SSO user updated: user='bob' source=USER origin=None"));
            }
        }

        [Fact]
        public void T14_ApplicationStateFromTheHelperBecomesTheCurrentStateAndAMalformedOneIsLogged()
        {
            var states = AppContainer.Container.Resolve<ApplicationStateChangeManager>();
            using (var log = new LogWatch())
            using (var helper = new Helper("USER", "alice", ""))
            {
                helper.Focus();

                // The helper passes the event on to the program through its input line.
                helper.Send("event TargetApplicationStateUpdated {\"patient\":{\"mrn\":\"MRN-5150\",\"lastName\":\"Okafor\"}}");
                StartedProgram.WaitFor(() => states.GetCurrentState().Patient.MRN == "MRN-5150");

                // Truncated JSON.
                helper.Send("event TargetApplicationStateUpdated {\"patient\":");
                StartedProgram.WaitFor(() => log.Messages.Contains("Couldn't parse ApplicationStateJson '{\"patient\":'"));
                // The malformed state leaves the last good one current.
                Assert.Equal("Okafor", states.GetCurrentState().Patient.LastName);
            }
        }

        /// <summary>
        /// Another application first, then the viewer, so that the viewer gains the focus; waits
        /// until the program has taken the viewer's field.
        /// </summary>
        static void FocusViewer(int port, string text, Func<bool> taken)
        {
            // Overwrite set to 1, so that a port set by an earlier test is replaced; the driver
            // reads it from this process's environment.
            SetNativeEnvironment("VDM_CLIENT_ENTRY_PORT", port.ToString(), 1);
            MacStandIn_FocusTextField("TextEdit", "");
            StartedProgram.WaitFor(() => Monitor.DictationAppWin?.GetProcessName() == "TextEdit", 20);
            MacStandIn_FocusTextField(Viewer, text);
            // taken lets each caller decide what counts as the field being taken: a local field or
            // the helper's proxy.
            StartedProgram.WaitFor(() => Monitor.DictationAppWin?.GetProcessName() == Viewer && taken(), 20);
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; stopping the listener frees it for
            // the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The helper stand-in as a process: its field's text as it prints it, and its input.</summary>
        sealed class Helper : IDisposable
        {
            /// <summary>
            /// Each helper gets its own port; the field initializer runs before the constructor,
            /// which hands it on.
            /// </summary>
            readonly int _port = FreePort();
            readonly Process _process;
            readonly List<string> _lines = new List<string>();

            public Helper(string application, string user, string text)
            {
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                // The helper runs under dotnet from its own assembly; the arguments are
                // application, user and text, in that order.
                start.ArgumentList.Add(typeof(RemoteSessionHelper.RemoteSession).Assembly.Location);
                start.ArgumentList.Add(application);
                start.ArgumentList.Add(user);
                start.ArgumentList.Add(text);
                // Only the child's environment; the program's driver gets the same port through
                // FocusViewer.
                start.Environment["VDM_CLIENT_ENTRY_PORT"] = _port.ToString();
                _process = Process.Start(start);
                // Output arrives on another thread, hence the lock; a null Data marks the end of
                // the stream and is not stored.
                _process.OutputDataReceived += (s, e) => { lock (_lines) if (e.Data != null) _lines.Add(e.Data); };
                // The handler is attached before reading begins, so no line is missed.
                _process.BeginOutputReadLine();
                // The helper prints this line once it is ready for the driver.
                StartedProgram.WaitFor(() => Lines.Any(l => l.StartsWith("Remote session helper stand-in on")), 30);
            }

            public string[] Lines
            {
                // A copy taken under the lock, so callers iterate a snapshot.
                get { lock (_lines) return _lines.ToArray(); }
            }

            /// <summary>The viewer gains the focus and the program takes the helper's field.</summary>
            public void Focus()
            {
                // A DispatchProxy as the active application means the program uses the helper's
                // remote field; the helper confirms channel 2 of the viewer's process.
                FocusViewer(_port, "", () => Monitor.GetActiveApp() is DispatchProxy && Lines.Contains("program connected: channel 2 of process " + Monitor.DictationAppWin.GetProcessId()));
            }

            public void Send(string line) => _process.StandardInput.WriteLine(line);

            public void WaitForField(string text)
            {
                // The helper prints its field as a JSON string, so the expected text is serialized
                // the same way; "PLAN: REST" becomes field: "PLAN: REST".
                string line = "field: " + JsonSerializer.Serialize(text);
                try
                {
                    StartedProgram.WaitFor(() => Lines.LastOrDefault(l => l.StartsWith("field: ")) == line, 20);
                }
                catch (TimeoutException)
                {
                    // On timeout, the assert reports the expected line and the last one printed
                    // instead of a bare timeout.
                    Assert.Equal(line, Lines.LastOrDefault(l => l.StartsWith("field: ")));
                }
            }

            public void Dispose()
            {
                // Closing the helper's input tells it to end; it is killed if it has not exited
                // after 10000 ms.
                _process.StandardInput.Close();
                if (!_process.WaitForExit(10000))
                    _process.Kill();
                _process.Dispose();
            }
        }

        /// <summary>The program's log messages while it is watched.</summary>
        sealed class LogWatch : IDisposable
        {
            readonly MemoryAppender _appender = new MemoryAppender();
            /// <summary>
            /// The root logger of the repository holding the program's assembly, so every logger in
            /// that repository reaches the appender.
            /// </summary>
            readonly Logger _root = ((Hierarchy)log4net.LogManager.GetRepository(typeof(ApplicationTextFieldMonitor).Assembly)).Root;

            public LogWatch()
            {
                _root.AddAppender(_appender);
            }

            public string[] Messages => _appender.GetEvents().Select(e => e.RenderedMessage).ToArray();

            public void Dispose()
            {
                // Removed again, so that later watches see only their own messages.
                _root.RemoveAppender(_appender);
            }
        }
    }
}
