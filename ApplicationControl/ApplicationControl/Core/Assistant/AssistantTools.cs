/*
 * Builds JSON strings for assistant list items and suggestions by serializing the matching
 * SubItems object with Json.NET and inserting a Type discriminator right after the opening brace.
 */
using ApplicationControl.Core.Assistant.Messages.SubItems;
using Newtonsoft.Json;

namespace ApplicationControl.Core.Assistant
{
    public static class AssistantTools
    {
        /// <summary>
        /// Index 1 is just past '{', so {"Heading":"H",...} becomes {'Type': 'generic',
        /// "Heading":"H",...}. The Type entry uses single quotes, which Json.NET's reader accepts.
        /// </summary>
        public static string CreateGenericListItemJson(string heading, string line1, string line2, string line3, string line4)
        {
            return JsonConvert.SerializeObject(new ListItemGeneric(heading, line1, line2, line3, line4)).Insert(1, "'Type': 'generic', ");
        }

        public static string CreateMedicationListItemJson(string name, string line1, string line2, string line3, string line4, bool discontinued)
        {
            return JsonConvert.SerializeObject(new ListItemMedication(name, line1, line2, line3, line4, discontinued)).Insert(1, "'Type': 'medication', ");
        }

        public static string CreateBasicSuggestion(string id, string displayText, string voiceGrammar, string messageWhenExecuted)
        {
            return JsonConvert.SerializeObject(new SuggestionBasic(id, displayText, voiceGrammar, messageWhenExecuted)).Insert(1, "'Type': 'basic', ");
        }
    }
}
