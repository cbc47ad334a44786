using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using AppKit;
using Autofac;
using DesktopDictation.DictationTarget;
using FluentValidation;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Tests.Engine;
using Xamarin.Forms;

namespace SelsaLia.Tests.Windows
{
    /// <summary>
    /// Starts the UI as the host does (main thread, Xamarin.Forms, the container of pages, view
    /// models and validators) with stand-ins for the window manager, the recorder and the text
    /// field monitor, and an in-memory target field.
    /// </summary>
    public class WindowsHost
    {
        public readonly IWindowManager WindowManager;
        public readonly IApplicationTextFieldMonitor TextFieldMonitor;
        public readonly Fake TextFieldMonitorFake;
        public readonly MemoryTextControl Control;
        public readonly MemoryAppWindow Window = new MemoryAppWindow();
        public readonly ApplicationTextField Field;
        public readonly IPageFactory PageFactory = new SelsaLia.macOS.UI.PageFactory();

        public WindowsHost(string text)
        {
            // Must run before the page factory creates any page.
            UiHost.Start();

            Control = new MemoryTextControl(text);
            Field = ApplicationTextField.GetInstance(Control, Window, null, null, null, null, new DictationTextProcessing());
            WindowManager = Fake.Create<IWindowManager>(out _);
            TextFieldMonitor = Fake.Create<IApplicationTextFieldMonitor>(out TextFieldMonitorFake);
            // Answers are keyed by member name, and property getters use their get_ name. Both app
            // lookups return the same field, so text lands in Control whichever one is called.
            TextFieldMonitorFake.Answers["GetActiveApp"] = _ => Field;
            TextFieldMonitorFake.Answers["GetAppForWindow"] = _ => Field;
            TextFieldMonitorFake.Answers["get_DictationAppWin"] = _ => Window;
            TextFieldMonitorFake.Answers["get_FocusAppWin"] = _ => Window;

            var cb = new ContainerBuilder();
            var program = typeof(AppContainer).Assembly;
            // Every type in the program assembly resolves as itself, so pages and view models need
            // no registration of their own.
            cb.RegisterAssemblyTypes(program).AsSelf();
            // Validators are also resolved through their interfaces.
            cb.RegisterAssemblyTypes(program).Where(t => typeof(IValidator).IsAssignableFrom(t)).AsImplementedInterfaces();
            cb.RegisterInstance(WindowManager).As<IWindowManager>();
            cb.RegisterInstance(PageFactory).As<IPageFactory>();
            cb.RegisterInstance(TextFieldMonitor).As<IApplicationTextFieldMonitor>();
            cb.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            cb.RegisterInstance(Fake.Create<IRecordingControl>(out _)).As<IRecordingControl>();
            // One DictationResultManager is shared by everything this container resolves.
            cb.RegisterType<DictationResultManager>().SingleInstance();
            cb.RegisterInstance(new UserSettingsMonitor(new UserSessionDetails(), null, false));
            // Replaces the static container set by any earlier host.
            AppContainer.Container = cb.Build();
        }
    }
}
