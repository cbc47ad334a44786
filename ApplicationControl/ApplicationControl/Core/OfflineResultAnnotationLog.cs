/*
 * Sends result annotation log entries straight to the current recognizer when one exists.
 * Otherwise it appends each entry as its own encrypted JSON line to a file in the shareable data
 * directory. CommitLogToRAL later replays every readable line into a given recognizer and then
 * deletes the file. Entries without their own id take ascending ids from a static counter above
 * StartRalEventId. A static lock serializes appends and replay within the process, and opening the
 * file with no sharing blocks other processes during each access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Configuration.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using Newtonsoft.Json;
using ResourceManagement;
using IAsyncRecognizer = Interop.AnyModalCaptureCLR.IAsyncRecognizer;

namespace ApplicationControl.Core
{
    /// <summary>
    /// Save Result Annotation Log (RAL) events encrypted to file.
    /// </summary>
    public class OfflineResultAnnotationLog
    {
        /// <summary>
        /// Ids are pre-incremented, so the first generated id is 999999 + 1 = 1000000.
        /// </summary>
        public const int StartRalEventId = 999999;

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private static readonly string _baseFileName = "offlineRAL.orl";
        private readonly string _fullPath = Path.Combine(FileSystem.ShareableDataDirectory, _baseFileName);
        private static readonly object _lock = new object();
        /// <summary>
        /// Shared by all callers, and starts over at StartRalEventId whenever the class is loaded.
        /// </summary>
        private static int _ralEventId = StartRalEventId;

        public static OfflineResultAnnotationLog Singleton { get; } = new OfflineResultAnnotationLog();

        private OfflineResultAnnotationLog() { }

        public void AddEventLog(string propName, string propValue)
        {
            AddLog(++_ralEventId, propName, propValue);
        }
        
        /// <summary>
        /// Modifies the caller's dictionary: "time" is always set to the current local time,
        /// overwriting any supplied value, before serialization.
        /// </summary>
        public void AddEventLog(string propName, Dictionary<string, string> propValue)
        {
            if (!propValue.ContainsKey("time"))
            {
                propValue.Add("time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            else
            {
                propValue["time"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            }
            
            var json = JsonConvert.SerializeObject(propValue);

            AddLog(++_ralEventId, propName, json);
        }

        public void AddLog(int id, string propKey, string propValue)
        {
            // With a live recognizer the entry bypasses the file entirely, and exceptions from
            // this call are not caught here.
            if (CommonResourceProvider.CurrentRecognizer != null)
            {
                CommonResourceProvider.CurrentRecognizer.addResultAnnotationLog(id, propKey, propValue);

                return;
            }

            try
            {
                //lock so we can have multiple instances of DNS
                lock (_lock)
                {
                    // Append creates the file if it is missing. If another process holds the file,
                    // the open throws, the catch below logs it, and the entry is dropped.
                    using (var fs = new FileStream(_fullPath, FileMode.Append, FileAccess.Write, FileShare.None))
                    using (var sw = new StreamWriter(fs))
                    {
                        // Each entry is encrypted separately and written as one line, which lets
                        // CommitLogToRAL decrypt entries line by line.
                        var dto = Util.EncryptSharedString(JsonConvert.SerializeObject(new OfflineRALRepresentation { Id = id, Key = propKey, Value = propValue }), true);
                        sw.WriteLine(dto.EncryptedString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the length of the value, not its content.
                _log.Error($"Failed to write to offline RAL {propKey}: valueLen={propValue?.Length ?? 0}", ex);
            }
        }

        public void CommitLogToRAL(IAsyncRecognizer rec)
        {
            if (!File.Exists(_fullPath))
            {
                return;
            }

            _log.Info("logging from offline");

            try
            {
                lock (_lock)
                {
                    using (var fs = new FileStream(_fullPath, FileMode.Open, FileAccess.Read, FileShare.None))
                    using (var sr = new StreamReader(fs))
                    {
                        var line = string.Empty;

                        // Each line is decoded independently, so a line that fails to decrypt or
                        // deserialize is logged and skipped while the rest are still replayed.
                        while ((line = sr.ReadLine()) != null)
                        {
                            try
                            {
                                var rep = JsonConvert.DeserializeObject<OfflineRALRepresentation>(Util.DecryptSharedStringBase64(line, null));

                                // With a null recognizer the lines are still read and decoded, but
                                // nothing is replayed, and the file is still deleted.
                                if (rec != null)
                                {
                                    rec.addResultAnnotationLog(rep.Id, rep.Key, rep.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error("Failed to write offline log data to RAL", ex);
                            }
                        }
                    }

                    // Deletes the file after all lines are processed, including failed ones.
                    // Because this happens inside the lock, no append from this process can land
                    // between reading and deleting.
                    File.Delete(_fullPath);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error processing offline logs to RAL", ex);
            }
        }

        /// <summary>
        /// Serialize the macroExecutionDetails to JSON and log it to RAL (Result Annotation Log)
        /// if macroExecutionDetails specifies LogToRal = true.
        /// </summary>
        public void LogMacroExecutionDetails(Macros.MacroExecutionDetails macroExecutionDetails)
        {
            try
            {
                if (macroExecutionDetails == null)
                {
                    _log.Warn("macroExecutionDetails is null");
                    // Breaks only when a debugger is attached; otherwise the null is just logged.
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    return;
                }

                if (!macroExecutionDetails.LogToRal)
                {
                    // caller doesn't want to log the event to RAL
                    return;
                }

                string serializedMacroDetails = macroExecutionDetails.ToString();
                // With voice details present, the entry uses their ResultId and bypasses the
                // generated counter; otherwise AddEventLog assigns the next generated id.
                if (macroExecutionDetails.VoiceDetails != null)
                {
                    AddLog(macroExecutionDetails.VoiceDetails.ResultId, "DD.FieldManagerMacros", serializedMacroDetails);
                }
                else
                {
                    AddEventLog("DD.FieldManagerMacros", serializedMacroDetails);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
    }
}
