using System;
using System.Text;
using ApplicationControl.Core.Macros;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    public class MacroDeserializationTests
    {
        /// <summary>The host's RTF conversion, reduced to marking what it converted.</summary>
        class TextConversion : ITextConversion
        {
            /// <summary>
            /// The prefixes mark what a conversion produced, so the asserts can tell converted text
            /// from text read as is.
            /// </summary>
            public string ConvertRtfToPlainText(string rtf) => "plain:" + rtf;
            public string ConvertPlainTextToRtf(string plainText) => "rtf:" + plainText;
        }

        /// <summary>
        /// Each action is an array of a ClassFullName object naming the type, then its properties.
        /// Action("X", "[]") gives [{"ClassFullName":"X"},[]].
        /// </summary>
        static string Action(string className, string props) => $"[{{\"ClassFullName\":\"{className}\"}},{props}]";

        [Fact]
        public void MacroWithSequenceAndLegacyWordActionIsRead()
        {
            // The legacy word action carries its text as Base64 of UTF-8 bytes.
            string word = Convert.ToBase64String(Encoding.UTF8.GetBytes("Signed electronically"));
            string sequence = Action("ApplicationInterfaceLib.Core.Macros.ActionSequence", "[[" +
                Action("ApplicationInterfaceLib.Core.Macros.ActionText", "[{\"PlainText\":\"Reviewed\"},{\"Format\":1}]") + "," +
                Action("ApplicationInterfaceLib.Core.Macros.ActionPressKeys", "[[\"Control+S\",\"Tab\"]]") + "," +
                Action("DesktopDictation.Macros.ActionWordMacro", $"[{{\"SerializedMacroData\":\"{word}\"}},{{\"SerializationMethod\":\"TextOnly\"}}]") + "," +
                Action("Some.Unknown.Action", "[]") + "]]");
            string json = "[[{\"Guid\":\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\"},{\"DisplayForm\":\"sign note\"},{\"Grammar\":\"sign\u00a0note\"}," +
                          "{\"Action\":" + sequence + "}]]";

            Macro macro = MacroDeSerialization.DeSerializeMacro(json, new TextConversion());

            Assert.Equal(new Guid("3f2504e0-4f89-11d3-9a0c-0305e82c3301"), macro.MacroID);
            Assert.Equal("sign note", macro.DisplayForm);
            Assert.Equal("sign note", macro.Grammar);
            var actions = Assert.IsType<ActionSequence>(macro.Action).Actions;
            // The unknown action stays as an ActionFailed instead of being dropped, so there are
            // four actions.
            Assert.Equal(4, actions.Count);
            var text = Assert.IsType<ActionText>(actions[0]);
            Assert.Equal("Reviewed", text.PlainText);
            Assert.Equal(ActionText.FormatType.PlainText, text.Format);
            // Key names such as "Control+S" are read into combined FdKey flags.
            Assert.Equal(new[] { FdKey.Control | FdKey.S, FdKey.Tab }, Assert.IsType<ActionPressKeys>(actions[1]).Keys);
            var legacy = Assert.IsType<ActionText>(actions[2]);
            Assert.Equal("Signed electronically", legacy.PlainText);
            // The legacy word macro becomes an ActionText whose RTF comes from converting its
            // plain text.
            Assert.Equal("rtf:Signed electronically", legacy.RtfText);
            Assert.IsType<ActionFailed>(actions[3]);
            // ContainsFailedActions looks inside sequences.
            Assert.True(macro.ContainsFailedActions());
        }

        [Fact]
        public void BrokenMacroBecomesAFailedMacro()
        {
            // An Action that is an object instead of an array makes reading fail without throwing.
            Macro macro = MacroDeSerialization.DeSerializeMacro("[[{\"Action\":{\"not\":\"an array\"}}]]", new TextConversion());

            Assert.True(macro.DeserializationFailed);
            // A macro that failed to read also reports failed actions.
            Assert.True(macro.ContainsFailedActions());
        }
    }
}
