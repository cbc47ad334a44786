using System;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using Echo.Contract;
using SelsaLia.Tests.Engine;
using Xunit;

namespace SelsaLia.Tests.SelsaLiaCore
{
    [Collection("settings")]
    public class EditTargetTextTests
    {
        [Fact]
        public void AssistantEditsTheTargetFieldsText()
        {
            var control = new MemoryTextControl("Patient denies fever.");
            var window = new MemoryAppWindow();
            IApplicationTextField field = ApplicationTextField.GetInstance(control, window, null, null, null, null, new DictationTextProcessing());
            var monitor = Fake.Create<IApplicationTextFieldMonitor>(out var monitorFake);
            // The monitor returns the field only for this window and null for any other.
            monitorFake.Answers[nameof(IApplicationTextFieldMonitor.GetAppForWindow)] = args => args[0] == window ? field : null;
            var windows = Fake.Create<IAppWindowFactory>(out var windowsFake);
            windowsFake.Answers[nameof(IAppWindowFactory.CreateAppWindow)] = args => window;
            // EchoHostControl creates its EditTargetText from these two host services.
            var type = typeof(SelsaLia.Core.Echo.EchoHostControl).Assembly.GetType("SelsaLia.Core.Echo.EditTargetText");
            // The type is looked up by name and built through reflection, with the arguments in
            // constructor order.
            var edit = (IEditTargetText)Activator.CreateInstance(type, monitor, windows);

            // The inserted text carries its own leading space, and the assertion below expects an
            // exact join.
            Assert.True(edit.InsertTextAtDocumentEnd(" Follow up in two weeks.", window.WindowHandle));
            Assert.Equal("Patient denies fever. Follow up in two weeks.", control.Text);
            Assert.True(edit.InsertTextBeforeWords("fever", "chills and ", window.WindowHandle));
            Assert.Equal("Patient denies chills and fever. Follow up in two weeks.", control.Text);
            // False is returned when the word is not in the text.
            Assert.False(edit.InsertTextBeforeWords("cough", "dry ", window.WindowHandle));
        }
    }
}
