using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;

namespace SelsaLia.Tests
{
    /// <summary>
    /// The program's macro step executors with only the services a test hands in; a failed step
    /// and the annotation log entries are not reported further.
    /// </summary>
    public class QuietMacroActionExecutorFactory : MacroActionExecutorFactory
    {
        public QuietMacroActionExecutorFactory(IBuiltInCommandExecutor commands = null, IApplicationTextFieldMonitor monitor = null,
            IKeyboard keyboard = null, ITextConversion textConversion = null)
            : base(commands, monitor, new ActivityLogCollector(), null, null, keyboard, null, null, textConversion) { }

        protected override void SequenceAction_ExecutionFailed(object sender, CommandExecutionFailedArgs args) { }

        protected override void ActionTextExecutor_AddRalEventEntry(string name, string value) { }
    }

    public static class TestMacros
    {
        /// <summary>A command group "Notes" with the command "sign note", whose step runs the built-in command NEW_PARAGRAPH.</summary>
        public const string SignNoteGroup = "[[[{\"DisplayForm\":\"Notes\"},{\"Macros\":[[[{\"Guid\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\"},{\"DisplayForm\":\"sign note\"}," +
                                            "{\"Action\":[{\"ClassFullName\":\"ApplicationInterfaceLib.Core.Macros.ActionBuiltInCommand\"},[{\"CommandId\":\"NEW_PARAGRAPH\"}]]}]]]}]]]";
    }
}
