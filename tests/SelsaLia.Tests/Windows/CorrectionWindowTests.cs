using System.Collections.Generic;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.Correction;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Models;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel;
using Xunit;

namespace SelsaLia.Tests.Windows
{
    /// <summary>
    /// Tests in this collection run one at a time, since each WindowsHost replaces the shared
    /// AppContainer.Container.
    /// </summary>
    [Collection("settings")]
    public class CorrectionWindowTests
    {
        [Fact]
        public void ChosenAlternativeReplacesTheSelectionInTheTargetField()
        {
            var host = new WindowsHost("The patient has a cough.");
            // Offsets are start and end: 18 to 23 covers "cough" in this 24-character text.
            host.Control.SetSelection(18, 23);
            var alternatives = Fake.Create<ICorrectionAlternativesProvider>(out var provider);
            provider.Answers["GetAlternatives"] = _ => new[] { "coffee" };
            var data = new CorrectionData(host.Field, host.Window, new DictationTextProcessing());

            // As WindowsDictationControl opens the correction window and applies its outcome.
            var page = host.PageFactory.Create<CorrectionPage>();
            var vm = new CorrectionPageViewModel(data, host.TextFieldMonitor, new List<DDUserWord>(), null, alternatives);
            // Without this handler the chosen word never reaches the control, and the text stays
            // unchanged.
            vm.CorrectionComplete += (s, e) => e.Value.InsertOrCancelCorrection();
            page.BindingContext = vm;

            // Clicking the first alternative in the list.
            vm.SelectedAlternative = vm.Alternatives[0];

            Assert.Equal("The patient has a coffee.", host.Control.Text);
        }

        [Fact]
        public void SpelledLettersAreSavedAsTheCorrection()
        {
            var host = new WindowsHost("Seen by Dr. Smyth today.");
            // Offsets 12 to 17 select "Smyth".
            host.Control.SetSelection(12, 17);
            var data = new CorrectionData(host.Field, host.Window, new DictationTextProcessing());

            var page = host.PageFactory.Create<SpellModePage, SpellModePageViewModel>(data);
            var vm = page.ViewModel;
            // The keyboard's keys, clicked one after another.
            foreach (var letter in new[] { "S", "M", "I", "T", "H" })
            {
                vm.SpellButtonClicked(new SpellModeAlphaNumericButton(new SpellingGlyph(letter), vm.SpellButtonClicked), System.EventArgs.Empty);
            }
            // Wait up to 10 seconds, in 50 ms steps, for all five letters to reach SpellText. If
            // they never do, Save still runs and the assertion reports the partial text.
            var deadline = System.DateTime.Now.AddSeconds(10);
            while (vm.SpellText != "SMITH" && System.DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(50);
            }
            vm.Save.Execute(null);

            Assert.Equal("Seen by Dr. SMITH today.", host.Control.Text);
        }
    }
}
