using ApplicationControl.Core;
using ApplicationControl.Core.DictationHistory;
using DesktopDictation.DictationTarget;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    [Collection("settings")]
    public class TextInsertionTests
    {
        static ApplicationTextField Field(MemoryTextControl control) =>
            ApplicationTextField.GetInstance(control, new MemoryAppWindow(), null, null, null, null, new DictationTextProcessing());

        static string Dictate(MemoryTextControl control, string text, bool recaseRightContext = false)
        {
            var field = Field(control);
            field.AutoCapExistingTextAfterPeriod = field.AutoLowercaseTextPreviouslyAtBeginOfSentence = recaseRightContext;
            var inserter = new TextFieldTextInserter(new DictationTextProcessing());
            inserter.InsertText(field, inserter.GetContext(field, TextFieldTextInserter.LeftWordCt, TextFieldTextInserter.RightWordCt), text);
            return control.Text;
        }

        [Fact]
        public void RecognizedTextIsSpacedAndCapitalizedForItsContext()
        {
            Assert.Equal("The patient is stable.  No acute distress", Dictate(new MemoryTextControl("The patient is stable."), "no acute distress"));
            Assert.Equal("The patient is stable", Dictate(new MemoryTextControl("The patient"), "is stable"));
            Assert.Equal("Pain", Dictate(new MemoryTextControl(""), "pain"));
            Assert.Equal("Denies pain, fever", Dictate(new MemoryTextControl("Denies pain,"), "fever"));
        }

        [Fact]
        public void TextBeforeTheCaretKeepsItsRightContext()
        {
            var control = new MemoryTextControl("Patient denies fever.");
            control.SetSelection(15, 15);

            Assert.Equal("Patient denies chills and fever.", Dictate(control, "chills and"));

            // A sentence dictated before a sentence's first word leaves that word capitalised.
            control = new MemoryTextControl("Stable. Cough resolved.");
            control.SetSelection(8, 8);
            Assert.Equal("Stable.  No fever.  Cough resolved.", Dictate(control, "no fever.", true));
        }

        [Fact]
        public void UndoAndRedoRestoreEachCommittedText()
        {
            var control = new MemoryTextControl("first");
            var field = Field(control);
            var history = new HistoryStore();
            history.Commit(field, control.Text);
            control.Text = "first second";
            history.Commit(field, control.Text);
            control.Text = "first second third";
            history.Commit(field, control.Text);

            history.Undo(field);
            Assert.Equal("first second", control.Text);
            history.Undo(field);
            Assert.Equal("first", control.Text);
            history.Redo(field);
            Assert.Equal("first second", control.Text);
        }
    }
}
