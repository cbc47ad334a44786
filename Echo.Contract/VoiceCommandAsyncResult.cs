/*
 * Holds an immutable voice command result with an id, a detail and text. The id acts as its
 * identity for equality, hashing and ToString.
 */
using System;

namespace Echo.Contract
{
    public struct VoiceCommandAsyncResult : IEquatable<VoiceCommandAsyncResult>
    {
        private readonly string _id;
        private readonly string _detail;
        private readonly string _text;

        /// <summary>
        /// No argument is checked, so any field, including the id, may be null.
        /// </summary>
        public VoiceCommandAsyncResult(string id, string detail, string text)
        {
            _id = id;
            _detail = detail;
            _text = text;
        }

        public string Id { get { return _id; } }

        public string Detail { get { return _detail; } }

        public string Text { get { return _text; } }

        public bool Equals(VoiceCommandAsyncResult other)
        {
            // CompareOrdinal treats two null ids as equal, so results with null ids equal each
            // other. Detail and text are ignored.
            return string.CompareOrdinal(Id, other.Id) == 0;
        }

        public override bool Equals(object obj)
        {
            return obj is VoiceCommandAsyncResult && Equals((VoiceCommandAsyncResult)obj);
        }

        public static bool operator ==(VoiceCommandAsyncResult voiceCommandAsyncResult1,
            VoiceCommandAsyncResult voiceCommandAsyncResult2)
        {
            return voiceCommandAsyncResult1.Equals(voiceCommandAsyncResult2);
        }

        public static bool operator !=(VoiceCommandAsyncResult voiceCommandAsyncResult1,
            VoiceCommandAsyncResult voiceCommandAsyncResult2)
        {
            return !voiceCommandAsyncResult1.Equals(voiceCommandAsyncResult2);
        }

        public override int GetHashCode()
        {
            // A null id hashes to zero, in step with Equals treating all null ids as equal.
            return Id == null ? 0 : Id.GetHashCode();
        }

        public override string ToString()
        {
            // This returns null when the result was built with a null id.
            return Id;
        }
    }
}
