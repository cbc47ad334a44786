/*
 * Event data for an assistant command: the command text and an optional list of result IDs, which
 * stays null when the caller passes none.
 */
using System;
using System.Collections.Generic;

namespace ApplicationControl.Core.Assistant
{
    public class AssistantCommandEventArgs : EventArgs
    {
        public AssistantCommandEventArgs(string text, List<int> resultIds = null)
        {
            Text = text;
            ResultIds = resultIds;
        }

        public string Text { get; set; }

        public List<int> ResultIds { get; set; }
    }
}
