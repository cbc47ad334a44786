using System;
using System.Linq;
using AppKit;
using ApplicationControl.Core;
using Autofac;
using CoreGraphics;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.macOS.UI;
using SelsaLia.macOS.UI.NativeWindow;
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms.Platform.MacOS;
using Xunit;

namespace SelsaLia.Tests.Start
{
    /// <summary>The program started by its entry point on the host stand-in; the tests run in name order (ByNameOrderer), Terminate last.</summary>
    [Collection("settings")]
    [TestCaseOrderer("SelsaLia.Tests.Start.ByNameOrderer", "SelsaLia.Tests")]
    public partial class StartTests : IClassFixture<StartedProgram>
    {
        /// <summary>
        /// One program is shared by all start tests through the class fixture.
        /// </summary>
        readonly StartedProgram program;

        public StartTests(StartedProgram program)
        {
            this.program = program;
        }

        [Fact]
        public void T01_StartShowsThePillAsMainPageAfterTheChecks()
        {
            // AppKit and the container's UI objects are checked on the program's main thread.
            program.OnMain(() =>
            {
                var container = AppContainer.Container;
                // The pill window is the instance registered as the native window.
                Assert.Same(program.Pill, container.Resolve<INativeWindow>());
                Assert.IsType<MacWindowManager>(container.Resolve<IWindowManager>());
                Assert.NotNull(container.Resolve<WindowsDictationControl>());
                // The pill page is hosted in the pill window by its own renderer.
                var renderer = Platform.GetRenderer(App.CorePage);
                Assert.IsType<PillPageRenderer>(renderer);
                Assert.Same(renderer.ViewController, program.Pill.ContentViewController);
                Assert.True(program.Pill.IsVisible);
                // The splash closed once the pill was set up.
                Assert.DoesNotContain(NSApplication.SharedApplication.Windows, w => w is SplashScreenWindow && w.IsVisible);
                return 0;
            });
        }

        [Fact]
        public void T02_ModalWindowIsHostedFoundByIdAndClosed()
        {
            var manager = program.OnMain(() => (MacWindowManager)AppContainer.Container.Resolve<IWindowManager>());
            var page = program.OnMain(() => new AboutPage(manager));
            var id = program.OnMain(() => manager.ShowModalWindow(page, new WindowFrame { Width = 300, Height = 200 }, ModalWindowOptions.StandardDialog));
            var window = program.OnMain(() => NSApplication.SharedApplication.Windows.Single(w => w.Identifier == id));
            Assert.True(manager.IsWindowAlive(id));
            Assert.Equal(id, manager.GetWindowIdentifier(page));
            Assert.True(window.IsVisible);
            Assert.Equal(new CGSize(300, 200), window.Frame.Size);
            Assert.Same(program.OnMain(() => Platform.GetRenderer(page).NativeView), window.ContentView);

            // Closing finishes later, so the window's liveness is polled rather than checked right
            // away.
            manager.CloseWindow(id);
            StartedProgram.WaitFor(() => !manager.IsWindowAlive(id));
            Assert.False(window.IsVisible);

            // Escape in the key window closes a closable page.
            var closable = program.OnMain(() => new AboutPage(manager));
            program.OnMain(() => { closable.Show(); return 0; });
            var closableId = manager.GetWindowIdentifier(closable);
            var closableWindow = program.OnMain(() => NSApplication.SharedApplication.Windows.Single(w => w.Identifier == closableId));
            // Escape goes to the key window, so the new page's window must be key for the event to
            // reach it.
            Assert.True(closableWindow.IsKeyWindow);
            program.OnMain(() =>
            {
                // The window number sends the event to that window; both character strings and the
                // key code describe Escape.
                NSApplication.SharedApplication.SendEvent(NSEvent.KeyEvent(NSEventType.KeyDown, CGPoint.Empty, 0, 0,
                    closableWindow.WindowNumber, null, "\u001b", "\u001b", false, (ushort)NSKey.Escape));
                return 0;
            });
            StartedProgram.WaitFor(() => !manager.IsWindowAlive(closableId));
            Assert.False(closableWindow.IsVisible);
        }

        [Fact]
        public void T09_DockMenuCentresThePill()
        {
            program.OnMain(() =>
            {
                var menu = program.Delegate.ApplicationDockMenu(NSApplication.SharedApplication);
                menu.ItemWithTitle("Center Pill").Activate();
                var visible = program.Pill.Screen.VisibleFrame;
                // The expected origin, not the centre, is at the middle of the visible frame. For
                // example, X 0 and width 1440 give Frame.X 720.
                Assert.Equal(visible.Width / 2 + visible.X, program.Pill.Frame.X);
                Assert.Equal(visible.Height / 2 + visible.Y, program.Pill.Frame.Y);
                return 0;
            });
        }

        [Fact]
        public void T28_TerminateEndsTheProgramAndSavesThePillPosition()
        {
            // The frame is read before Terminate, while the main loop can still run work.
            var frame = program.OnMain(() => program.Pill.Frame);
            var screenHeight = NSScreen.MainScreen.Frame.Height;

            // Terminate ends the host's one main loop for good, which is why this test is named to
            // sort last.
            program.OnMain(() => { NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication); return 0; });

            // The join succeeds only if Main returned after Terminate.
            Assert.True(program.MainThread.Join(TimeSpan.FromSeconds(10)));
            var saved = MachineUserSettings.Get(MachineUserSettingsKeys.PillFloatingLocation, new System.Drawing.Point(-1, -1));
            // The saved Y counts down from the top of the screen: screen height 900 and
            // frame.Bottom 150 give 750.
            Assert.Equal(new System.Drawing.Point((int)frame.Left, (int)(screenHeight - frame.Bottom)), saved);
        }
    }
}
