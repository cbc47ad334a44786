/*
 * Maps RecordingGroup values to and from the group strings used by the recognizer, with one
 * constant per group. ToRecognizerFieldGroup and Parse are inverses for all ten groups; All maps
 * to the empty string, and Parse also accepts null for it. StringValue returns the enum member
 * name instead, which differs from the recognizer string, e.g. DictationOnly versus "dictation".
 */
using System;
using System.ComponentModel;
using ApplicationControl.Core.Recording;

namespace ApplicationControl.Core.Extensions
{
    public static class RecordingGroupExtensions
    {
        /// <summary>
        /// The empty string stands for recording all groups; being const lets it serve as a case
        /// label in Parse.
        /// </summary>
        public const string RecordAllGroup = "";
        public const string CommandGroup = "commands";
        public const string DictationGroup = "dictation";
        public const string SleepModeGroup = "sleepMode";
        public const string AmbientModeGroup = "ambient";
        public const string AssistantModeGroup = "assistant";
        public const string SpellingGroup = "spelling";
        public const string EnrollmentGroup = "enrollment";
        public const string PronCollectionGroup = "proncollection";
        public const string SendToTranscription = "sendtotranscription";

        /// <summary>
        /// Enum.GetName returns null for a value that is not a defined member, such as an arbitrary
        /// integer cast to RecordingGroup.
        /// </summary>
        public static string StringValue(this RecordingGroup recordingGroup)
        {
            return Enum.GetName(typeof(RecordingGroup), recordingGroup);
        }

        /// <summary>
        /// Undefined enum values raise InvalidEnumArgumentException rather than falling back to a
        /// default. Adding a RecordingGroup member needs a case here and in Parse to keep the two
        /// in step.
        /// </summary>
        public static string ToRecognizerFieldGroup(this RecordingGroup recordingGroup)
        {
            switch (recordingGroup)
            {
                case RecordingGroup.DictationOnly:
                    return DictationGroup;
                case RecordingGroup.CommandOnly:
                    return CommandGroup;
                case RecordingGroup.All:
                    return RecordAllGroup;
                case RecordingGroup.Ambient:
                    return AmbientModeGroup;
                case RecordingGroup.Assistant:
                    return AssistantModeGroup;
                case RecordingGroup.Sleep:
                    return SleepModeGroup;
                case RecordingGroup.Spelling:
                    return SpellingGroup;
                case RecordingGroup.Enrollment:
                    return EnrollmentGroup;
                case RecordingGroup.PronCollection:
                    return PronCollectionGroup;
                case RecordingGroup.SendToTranscription:
                    return SendToTranscription;
                default:
                    throw new InvalidEnumArgumentException(nameof(recordingGroup), (Int32)recordingGroup,
                        typeof(RecordingGroup));
            }
        }

        /// <summary>
        /// Parse and async recognizer recording group into a RecordingGroup enum
        /// </summary>
        /// <param name="asyncRecognizerRecordingGroupString">The async recognizer recording group value that would be returned by the Value property from the IFieldGroup object</param>
        /// <returns></returns>
        public static RecordingGroup Parse(string asyncRecognizerRecordingGroupString)
        {
            // Matching is exact and case-sensitive, so "Dictation" throws NotImplementedException
            // while "dictation" gives DictationOnly.
            switch (asyncRecognizerRecordingGroupString)
            {
                case DictationGroup:
                    return RecordingGroup.DictationOnly;
                case CommandGroup:
                    return RecordingGroup.CommandOnly;
                case AmbientModeGroup:
                    return RecordingGroup.Ambient;
                case AssistantModeGroup:
                    return RecordingGroup.Assistant;
                case SleepModeGroup:
                    return RecordingGroup.Sleep;
                case EnrollmentGroup:
                    return RecordingGroup.Enrollment;
                case SpellingGroup:
                    return RecordingGroup.Spelling;
                case PronCollectionGroup:
                    return RecordingGroup.PronCollection;
                case SendToTranscription:
                    return RecordingGroup.SendToTranscription;
                // Null and the empty string both mean all groups, so a field group with no value
                // is treated as recording everything.
                case RecordAllGroup:
                case null:
                    return RecordingGroup.All;
                default:
                    throw new NotImplementedException($@"{asyncRecognizerRecordingGroupString} is not a valid RecordingGroup");
            }
        }
    }
}
