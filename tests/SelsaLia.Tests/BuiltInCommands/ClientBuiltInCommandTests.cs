using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.BuiltInCommands;
using Xunit;

namespace SelsaLia.Tests.BuiltInCommands
{
    public class ClientBuiltInCommandTests
    {
        /// <summary>
        /// A step with ShowDictionaryId must raise ShowDictionary exactly once and leave
        /// ShowCommands alone, so each step reaches only the show event of its own id.
        /// </summary>
        [Fact]
        public void CommandStepRaisesTheShowEventOfItsId()
        {
            var textFieldMonitor = Fake.Create<IApplicationTextFieldMonitor>(out _);
            var executor = new Client_BuiltInCommandExecutor(null, textFieldMonitor, null, null, null, null, null);
            int dictionaryShown = 0, commandsShown = 0;
            executor.ShowDictionary += (s, e) => dictionaryShown++;
            executor.ShowCommands += (s, e) => commandsShown++;

            var step = new ActionBuiltInCommand { CommandId = Client_BuiltInCommandExecutor.ShowDictionaryId };
            new ActionBuiltInCommandExecutor(step, executor, Fake.Create<IActivityLogCollector>(out _), null).Play(textFieldMonitor);

            Assert.Equal(1, dictionaryShown);
            Assert.Equal(0, commandsShown);
        }
    }
}
