/*
 * Generic assistant list entry holding a heading and four detail lines, all fixed at construction.
 * AssistantTools serializes it with these property names and tags it as generic.
 */
namespace ApplicationControl.Core.Assistant.Messages.SubItems
{
    public class ListItemGeneric : IAssistantItem
    {
        public string Heading { get; }

        public string DetailLine1 { get; }

        public string DetailLine2 { get; }

        public string DetailLine3 { get; }

        public string DetailLine4 { get; }

        public ListItemGeneric(string heading, string line1, string line2, string line3, string line4)
        {
            Heading = heading;
            DetailLine1 = line1;
            DetailLine2 = line2;
            DetailLine3 = line3;
            DetailLine4 = line4;
        }
    }
}
