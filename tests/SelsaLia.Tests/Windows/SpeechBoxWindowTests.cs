using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Xunit;

namespace SelsaLia.Tests.Windows
{
    [Collection("settings")]
    public class SpeechBoxWindowTests
    {
        [Fact]
        public void TextIsTransferredIntoTheTargetFieldAndRecalled()
        {
            var host = new WindowsHost("");

            // As WindowsDictationControl opens the speech box.
            var vm = new SpeechBoxViewModel(host.TextFieldMonitor, null, null, null, null, null, true);
            var page = host.PageFactory.Create<SpeechBoxPage>();
            page.BindingContext = vm;

            vm.SpeechBoxText = "no known allergies";
            vm.TransferTextCommand.Execute(null);

            // Transfer capitalizes the first letter in the field and empties the box.
            Assert.Equal("No known allergies", host.Control.Text);
            Assert.Equal(string.Empty, vm.SpeechBoxText);

            vm.RecallTextCommand.Execute(null);
            // Recall gives back the text as typed, with its lowercase first letter.
            Assert.Equal("no known allergies", vm.SpeechBoxText);

            // Drawn with text already in it, the box shows that text.
            var input = page.FindByName<NativeText>("textInput");
            input.Text = "no known allergies";
            // The renderer is created after Text is set, so this checks the first drawing, not a
            // later update.
            var box = (NativeTextRenderer)Platform.CreateRenderer(input);
            Assert.Equal("no known allergies", box.Control.TextView.Value);
        }
    }
}
