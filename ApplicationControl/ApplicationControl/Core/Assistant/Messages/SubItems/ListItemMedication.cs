/*
 * Medication list entry with a name, four detail lines and a discontinued flag; AssistantTools
 * serializes it with a medication tag. After construction, only Name and Discontinued can change.
 */
namespace ApplicationControl.Core.Assistant.Messages.SubItems
{
    public class ListItemMedication : IAssistantItem
    {
        public string Name { get; set; }

        public string DetailLine1 { get; }

        public string DetailLine2 { get; }

        public string DetailLine3 { get; }

        public string DetailLine4 { get; }

        public bool Discontinued { get; set; }

        public ListItemMedication(string name, string line1, string line2, string line3, string line4, bool discontinued)
        {
            Name = name;
            DetailLine1 = line1;
            DetailLine2 = line2;
            DetailLine3 = line3;
            DetailLine4 = line4;
            Discontinued = discontinued;
        }
    }
}
