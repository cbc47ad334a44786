/*
 * Defines the message kinds in an assistant conversation: item lists, patient summaries, received
 * and sent text, and suggestion sets. They share a base that implements INotifyPropertyChanged so
 * that bound views can refresh. Only the received and sent messages have settable properties, and
 * those raise PropertyChanged on every set. The list, patient and suggestion messages stay fixed
 * once constructed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ApplicationControl.Core.Assistant.Messages.SubItems;

namespace ApplicationControl.Core.Assistant.Messages
{
    public abstract class AssistantMessage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ListMessage : AssistantMessage
    {
        /// <summary>
        /// Keeps the sequence exactly as passed in; it is neither copied nor enumerated here.
        /// </summary>
        public IEnumerable<IAssistantItem> Items { get; }

        public ListMessage(IEnumerable<IAssistantItem> items)
        {
            Items = items;
        }
    }

    public class PatientMessage : AssistantMessage
    {
        public string Name { get; }

        public string Description { get; }

        public string Location { get; }

        public string Visit { get; }

        public PatientMessage(string name, string description, string location, string visit)
        {
            Name = name;
            Description = description;
            Location = location;
            Visit = visit;
        }
    }

    public class ReceivedMessage : AssistantMessage
    {
        private bool _waiting;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool Waiting
        {
            get => _waiting;
            set
            {
                _waiting = value;
                OnPropertyChanged();
            }
        }

        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning through the property raises PropertyChanged, but no handler can be attached
        /// yet, so no one is notified.
        /// </summary>
        public ReceivedMessage(string message)
        {
            Message = message;
        }
    }

    public class SentMessage : AssistantMessage
    {
        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public SentMessage(string message)
        {
            Message = message;
        }
    }

    public class SuggestionsMessage : AssistantMessage
    {
        public IEnumerable<IAssistantSuggestion> Suggestions { get; }

        public SuggestionsMessage(IEnumerable<IAssistantSuggestion> suggestions)
        {
            Suggestions = suggestions;
        }
    }
}
