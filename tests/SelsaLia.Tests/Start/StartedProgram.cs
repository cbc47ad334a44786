using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using Autofac;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using Configuration.Core;
using ResourceManagement;
using DesktopDictation.Config;
using HidControl;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI;
using SelsaLia.Tests.EngineStandIn;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace SelsaLia.Tests.Start
{
    /// <summary>
    /// Starts the program once, through its entry point (MainClass.Main) on its own main thread, as
    /// the README's start command does, and waits until the pill is the application's main page.
    /// The host has one main loop per process and Terminate ends it for good, so the start tests
    /// share this program and run in name order, Terminate last.
    /// </summary>
    public class StartedProgram : IDisposable
    {
        public readonly Thread MainThread;

        /// <summary>
        /// The profile server the local settings name: alice, a new user who chose the specialty
        /// Cardiology, with the command groups the start tests use.
        /// </summary>
        public readonly SpeakerServer Server = new SpeakerServer((UserSettingsConstants.SpecialtyId, "Cardiology"), (UserSettingsConstants.CoreMacrosJsonSerialization,
            "[" + StartTests.CloseNoteGroup[1..^1] + "," + StartTests.UndoThatGroup[1..^1] + "," + TestMacros.SignNoteGroup.Replace("sign note", StartTests.Command).Replace("\"Notes\"", "\"Review\"").Replace("3f2504e0", "4f2504e0")[1..^1] + "]"));
        readonly string settingsFile, previousLocalSettings;

        public StartedProgram()
        {
            // What the installer puts in the program's folder: the local settings the start loads (here
            // naming the profile server) and the strings.
            var folder = new MacFileSystemPaths();
            Directory.CreateDirectory(folder.LocalizationDirectory);
            settingsFile = Path.Combine(folder.ProgramDataDirectory, "localSettings.config");
            previousLocalSettings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : "<AppSettings/>";
            File.WriteAllText(settingsFile, $"<AppSettings><config key='{SettingKeys.ServerConnEndpoint}' value='{Server.Endpoint}'/></AppSettings>");
            File.WriteAllText(Path.Combine(Server.Folder, "specialties.json"), "{\"Cardiology\":{\"domain\":\"cardiology\",\"displayNames\":{\"en-US\":\"Cardiology\"}}}");
            // No auto-login left from an earlier run: the program starts signed out.
            FileSystem.Paths = folder;
            MachineUserSettings.LoadFromFile(false);
            AutoLogin.EraseAutoLoginInformation(null);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Localization", "en.json"), Path.Combine(folder.LocalizationDirectory, "en.json"), true);
            // The program registers its own main thread as the UI thread, as at a real start.
            UiThreadUtil.UnsetMainUiThread();
            var main = typeof(AppDelegate).Assembly.EntryPoint;
            MainThread = new Thread(() => main.Invoke(null, new object[] { new string[0] })) { IsBackground = true, Name = "main" };
            MainThread.Start();
            WaitFor(() => Delegate?.MainWindow is PillWindow && Xamarin.Forms.Application.Current?.MainPage == App.CorePage && App.CorePage != null, 120);
        }

        public AppDelegate Delegate => NSApplication.SharedApplication.Delegate as AppDelegate;

        public PillWindow Pill => (PillWindow)Delegate.MainWindow;

        /// <summary>Signs alice in through the program's login manager, unless someone is signed in.</summary>
        public void SignIn()
        {
            if (CommonResourceProvider.CurrentUserSettings == null)
                OnMain(() => { Server.Login(AppContainer.Container.Resolve<LoginManager>(), SpeakerServer.Password); return 0; });
        }

        /// <summary>Runs the work on the program's main thread and returns its result.</summary>
        public T OnMain<T>(Func<T> work)
        {
            T result = default;
            NSApplication.SharedApplication.InvokeOnMainThread(() => result = work());
            return result;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The program did not get there in " + seconds + " s.");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (MainThread.IsAlive)
            {
                NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                MainThread.Join(TimeSpan.FromSeconds(10));
            }
            // The start pointed the data folders at the program's own and registered its main
            // thread; the other tests use their own.
            FileSystem.Paths = new TestPaths();
            UiThreadUtil.UnsetMainUiThread();
            File.WriteAllText(settingsFile, previousLocalSettings);
            Server.Dispose();
        }
    }

    /// <summary>Runs a class's tests in the order of their names.</summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
