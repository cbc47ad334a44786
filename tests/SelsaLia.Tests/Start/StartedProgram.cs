using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppKit;
using ApplicationControl.Core;
using Configuration.Core;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace SelsaLia.Tests.Start
{
    /// <summary>
    /// Starts the program once, through its entry point (MainClass.Main) on its own main thread, as
    /// the README's start command does, and waits until the pill is the application's main page.
    /// The host has one main loop per process and Terminate ends it for good, so the start's jobs
    /// share this program and run in order, Terminate last.
    /// </summary>
    public class StartedProgram : IDisposable
    {
        public readonly Thread MainThread;

        public StartedProgram()
        {
            // What the installer puts in the program's folder: the local settings the start loads (an
            // empty one is enough) and the strings.
            var folder = new MacFileSystemPaths();
            Directory.CreateDirectory(folder.LocalizationDirectory);
            var settings = Path.Combine(folder.ProgramDataDirectory, "localSettings.config");
            if (!File.Exists(settings))
                File.WriteAllText(settings, "<AppSettings/>");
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
        }
    }

    /// <summary>Runs a class's tests in the order of their names.</summary>
    public class ByNameOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
    }
}
