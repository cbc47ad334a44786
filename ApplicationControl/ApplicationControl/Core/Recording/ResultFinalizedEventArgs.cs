/*
 * Turns a finished recognizer result into event data. The constructor picks the primary
 * alternative and copies its text, field and JSON detail. From the detail it derives tokens,
 * average confidence, endpoint and wake word flags, the last token's end time and an optional
 * CommandResult. The recording group is either passed in or looked up by the result's start time
 * in a rolling history of group changes. A detected wake word upgrades None or CommandOnly to
 * Ambient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Extensions;
using Interop.AnyModalCaptureCLR;
using IAsyncResult = Interop.AnyModalCaptureCLR.IAsyncResult;
using log4net;

namespace ApplicationControl.Core.Recording {
    [DebuggerDisplay(
        "RESULTID: {ResultId}  GROUP: {RecordingGroup}  TEXT: {DictationText} FIELDID: {FieldId}  COMMANDID: {Command?.CommandId} MACROID: {Command?.CommandId} "
    )]
    public class ResultFinalizedEventArgs : EventArgs, IResultFinalizedEventArgs {
        private static readonly ILog _log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IAsyncRecognizer Recognizer { get; }

        public RecordingGroup RecordingGroup { get; }

        public IAsyncResult Result { get; }

        public IAsyncResultAlternative PrimaryAlternative { get; }

        public AsyncResultToken[] Tokens { get; }

        public int ResultId { get; }

        public bool IsPartialResult { get; }

        public string DictationText { get; }

        public string FieldId { get; }

        public string FieldType { get; }

        public ICommandResult Command { get; }

        public string JsonDetail { get; }

        public int AudioLength { get; }

        public float Confidence { get; }

        public int AudioId { get; }

        public DateTime AudioStartTime { get; }

        public long LastTokenEndTimeSinceEpoch { get; } = -1;

        public bool IsEndpointDetected { get; }
        public bool IsWakeWordDetected { get; }

        /// <summary>
        /// Computes the result's local start time first and uses it to pick the group that was
        /// active when its audio began.
        /// </summary>
        public ResultFinalizedEventArgs(IAsyncRecognizer recognizer, IAsyncResult result,
                                        RollingList<RecordingGroupChange> groupChanges) : this(recognizer, result,
                                                                                               GetApplicableGroup(
                                                                                                   GetStartTime(result),
                                                                                                   groupChanges)) {
            
        }

        public ResultFinalizedEventArgs(IAsyncRecognizer recognizer, IAsyncResult result,
                                        RecordingGroup recordingGroup) {
            Recognizer = recognizer;
            Result = result;
            // Falls back to the first alternative when there is no best one, and to null when the
            // list is empty, which leaves text, field and detail null.
            PrimaryAlternative = result.getBestResultAlternative() ??
                                 (result.resultAlternatives.Length > 0 ? result.resultAlternatives[0] : null);
            IsPartialResult = result.isPartialResult();
            AudioLength = result.resultAudioLength;

            ResultId = result.resultId;
            AudioId = result.audioId;
            AudioStartTime = GetStartTime(result);

            RecordingGroup = recordingGroup;

            DictationText = PrimaryAlternative != null ? PrimaryAlternative.text : null;
            FieldId = PrimaryAlternative != null ? PrimaryAlternative.fieldId : null;
            FieldType = PrimaryAlternative != null ? PrimaryAlternative.fieldType : null;
            JsonDetail = PrimaryAlternative != null ? PrimaryAlternative.detail : null;

            // Without JSON detail the derived values keep their defaults: null tokens and command,
            // zero confidence, both flags false and -1 for the last token end time.
            if (JsonDetail != null) {
                Tokens = JsonDetail.GetTokensFromJsonDetail();

                Confidence = JsonDetail.GetAverageConfidenceFromJsonDetail();

                IsEndpointDetected = AsyncResultExtension.isEndpointDetected(PrimaryAlternative);
                IsWakeWordDetected = PrimaryAlternative.GetWakeWordStartTimeInMs() != -1;
                if (IsEndpointDetected) {
                    // Adds the last token's end offset to the result's start time; for example, a
                    // start of 1,700,000,000,000 and an offset of 1,250 give 1,700,000,001,250.
                    LastTokenEndTimeSinceEpoch = result.startTime + JsonDetail.GetLastTokenEndTimeOffset();
                }

                var commandId = JsonDetail.GetCommandIdFromJsonDetail();

                var commandType = CommandResult.GetCommandType(FieldId, commandId);

                // Create a command result if there is a command
                if (commandType != CommandType.None) {
                    // A command that cannot be parsed, such as one with a missing or non-numeric
                    // macro id, is logged and Command stays null.
                    try {
                        Command = new CommandResult(commandType, FieldId, JsonDetail, commandId);
                    } catch (Exception e) {
                        _log.Warn("failed to parse command. pretending there wasn't one", e);
                    }
                }
            }

            // update the recording group in case the wake word was detected
            if (IsWakeWordDetected && (recordingGroup == RecordingGroup.None ||
                                       recordingGroup == RecordingGroup.CommandOnly)) {
                // Only None and CommandOnly are raised to Ambient; other groups, such as All, are
                // kept.
                RecordingGroup = RecordingGroup.Ambient;
            }
        }

        private static DateTime GetStartTime(IAsyncResult result) {
            // Converted to local time so it compares directly with
            // RecordingGroupChange.TimeChanged, which comes from DateTime.Now.
            return result.startTime.FromEPOCHInMilliseconds().ToLocalTime();
        }

        private static RecordingGroup GetApplicableGroup(DateTime audioStartTime,
                                                         RollingList<RecordingGroupChange> groupChanges) {
            // With no recorded changes the group is unknown, so All is assumed.
            if (groupChanges == null || groupChanges.Count == 0) {
                return RecordingGroup.All;
            }

            // maybe at first I was unsure of the relationship between result time and the recorded status, 
            // but root result time is the very moment reco started looking at audio, so I think 
            // It is either a hard > or >=, not sure which.

            if (groupChanges.Latest.TimeChanged < audioStartTime) {
                // When the newest change already preceded the audio, that group was active for the
                // whole result.
                return groupChanges.Latest.RecordingGroup;
            }

            // Otherwise walk the changes oldest first, as RollingList enumerates them, keeping the
            // last one not later than the audio start; this relies on changes being added in time
            // order. Example: Ambient at 10:00:00, CommandOnly at 10:00:05 and None at 10:00:09,
            // with audio at 10:00:07, return CommandOnly.
            using (IEnumerator<RecordingGroupChange> enumer = groupChanges.GetEnumerator()) {
                if (!enumer.MoveNext()) {
                    return RecordingGroup.All;
                }

                RecordingGroupChange prevStatusChange = enumer.Current;

                // If even the oldest kept change came after the audio started, the history does
                // not reach back far enough and All is returned.
                if (prevStatusChange.TimeChanged > audioStartTime) {
                    return RecordingGroup.All;
                }

                while (enumer.MoveNext()) {
                    RecordingGroupChange currentStatusChange = enumer.Current;

                    if (currentStatusChange.TimeChanged > audioStartTime) {
                        return prevStatusChange.RecordingGroup;
                    }

                    prevStatusChange = enumer.Current;
                }
            }

            // This is an extremely bizarre scenario.  It means that all of the results recorded since the app started
            // were from before a command was given
            return RecordingGroup.All;
        }
    }
}
