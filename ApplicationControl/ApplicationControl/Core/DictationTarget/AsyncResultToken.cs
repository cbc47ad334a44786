/*
 * Turns one recognition result, passed as an ArrayList, into display text plus an optional command
 * id. Index 0 supplies the text and index 3 the command id. When the command id is not blank,
 * known layout commands replace the text with a bracketed label, and IsCommand reports whether
 * such an id is present.
 */
using System;
using System.Collections;

namespace ApplicationControl.Core.DictationTarget
{
    public class AsyncResultToken
    {
        public string Text { get; set; }
        public string SpokenForm { get; set; }
        public string CommandId { get; set; }
        /// <summary>
        /// True only when CommandId holds non-whitespace text. The constructor assigns CommandId
        /// only from a non-blank element, so a token built from data with a blank index 3 reports
        /// false.
        /// </summary>
        public bool IsCommand => !string.IsNullOrWhiteSpace(CommandId);
        public DateTime TimeStamp;

        public AsyncResultToken(ArrayList data)
        {
            if (null == data)
            {
                throw new ArgumentNullException("data");
            }

            // Index 0 and index 3 are read, so data must have at least four elements or the
            // indexer throws. The "as string" casts give null for elements that are not strings.
            Text = data[0] as string;
            string commandId = data[3] as string;
            if (!string.IsNullOrWhiteSpace(commandId))
            {
                CommandId = commandId;
                switch (CommandId)
                {
                    case "SECTION":
                        Text = "<new section>";
                        break;

                    case "SUBSECTION":
                        Text = "<new subsection>";
                        break;

                    case "INSERT_LIST":
                        Text = "<new list>";
                        break;

                    case "LIST_ITEM":
                    case "SQR_LIST_ITEM":
                    case "SQR_LIST_ITEM_EXCLUDE":
                        Text = "<list item>";
                        break;

                    // This is the one case that produces two labels, giving "<new paragraph> <list
                    // item>". Ids not listed in this switch keep the index 0 text but still set
                    // CommandId.
                    case "POTENTIAL_LIST_ITEM":
                        Text = "<new paragraph> <list item>";
                        break;

                    case "LIST_ITEM_NEXT":
                        Text = "<next item>";
                        break;

                    case "LIST_TERMINAL":
                        Text = "<terminate list>";
                        break;

                    case "INDENT_SELECTION":
                        Text = "<indent>";
                        break;

                    case "UNINDENT_SELECTION":
                        Text = "<unindent>";
                        break;

                    case "NEW_LINE":
                        Text = "<new line>";
                        break;

                    case "INSERT_PARAGRAPH":
                        Text = "<new paragraph>";
                        break;
                }
            }
        }
    }
}
