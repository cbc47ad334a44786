using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Extensions;
using ApplicationInterfaceLib.Core;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    public class ResultAndMappingTests
    {
        /// <summary>
        /// Only the third token has a non-empty fourth field, and it is the one expected to be a
        /// command. It also has no confidence.
        /// </summary>
        const string Detail = "{\"commandId\":\"SELECT_NEXT_N_TOKENS\",\"tags\":[\"macroId=42\",\"other=1\"]," +
                              "\"tokensWithTimeStamps\":[[\"select\",0,300,\"\",0,0,{\"confidence\":\"0.8\"}],[\"next\",300,700,\"\",0,0,{\"confidence\":\"0.6\"}],[\"new section\",700,1200,\"SECTION\"]]}";

        [Fact]
        public void ResultDetailGivesTokensCommandAndConfidence()
        {
            var tokens = Detail.GetTokensFromJsonDetail();

            Assert.Equal(3, tokens.Length);
            Assert.Equal("select", tokens[0].Text);
            Assert.False(tokens[0].IsCommand);
            Assert.True(tokens[2].IsCommand);
            Assert.Equal("<new section>", tokens[2].Text);
            Assert.Equal("SELECT_NEXT_N_TOKENS", Detail.GetCommandIdFromJsonDetail());
            Assert.Equal("42", Detail.GetMacroIdFromJsonDetailTags());
            // (0.8 + 0.6) / 3 ≈ 0.467. The token without a confidence still counts in the divisor.
            Assert.Equal(1.4f / 3, Detail.GetAverageConfidenceFromJsonDetail(), 3);
            // The end offset of the last token.
            Assert.Equal(1200, Detail.GetLastTokenEndTimeOffset());
            // -1 when the detail has no tokens.
            Assert.Equal(-1, "{}".GetAverageConfidenceFromJsonDetail());
        }

        [Fact]
        public void KeyAndCommandMappingsRoundTrip()
        {
            var typed = new VirtualKey("Ctrl + Shift + F5");
            var mapped = new MapActionKeyPress(typed.KeysConverted);

            // The display name upper-cases both the modifiers and the key.
            Assert.Equal("CTRL + SHIFT + F5", mapped.DisplayName);
            Assert.Equal(typed.KeysConverted, new VirtualKey(mapped.DisplayName).KeysConverted);
            Assert.Equal(mapped, mapped.CloneDeep());

            var command = new MapActionBuiltInCommand("SELECT_NEXT_3_TOKENS", null);
            // The count is taken out of the id: "SELECT_NEXT_3_TOKENS" becomes the N form with
            // NumTokensToSelect 3.
            Assert.Equal("SELECT_NEXT_N_TOKENS", command.CommandId);
            Assert.Equal(3, command.NumTokensToSelect);
            // The display name spells the count out in words.
            Assert.Equal("select next three words", command.DisplayName);
            Assert.Equal(command, command.CloneDeep());
            // Equality ignores the count, since the 3 and 5 forms compare equal.
            Assert.Equal(command, new MapActionBuiltInCommand("SELECT_NEXT_5_TOKENS", null));
        }
    }
}
