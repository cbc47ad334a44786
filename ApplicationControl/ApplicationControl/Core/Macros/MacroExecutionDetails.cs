/*
 * Records one run of a command or macro: what ran, how it was triggered, from which device, an
 * optional key and button, and the UTC time set by the main constructor. Instances come from the
 * constructors, from Construct for mapped UI actions, or from GetMacroExecutionDetailsFromJson.
 * ToString writes a JSON object whose keys that method reads back, though the stored time and any
 * voice result are not restored. For voice-triggered runs the recognizer result is kept in
 * VoiceDetails, and the IfVoiceCommand helpers read range text, token count and word boundaries
 * from its JSON detail through AsyncResultExtension.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core.Recording;
using ApplicationControl.Core.ButtonMapping.Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using ApplicationControl.Core.Extensions;

namespace ApplicationControl.Core.Macros
{
    public class MacroExecutionDetails
    {
        public string CommandName { get; }
        public CommandType CommandType { get; }
        public MacroExecutionSource ExecutionSource { get; }
        public MacroDeviceType DeviceType { get; }
        public string Key { get; set; }
        public string Button { get; set; }
        /// <summary>
        /// Set to the UTC time of construction by the main constructor; the parameterless
        /// constructor leaves it at DateTime.MinValue.
        /// </summary>
        public DateTime ExecutionTime { get; private set; }
        public IResultFinalizedEventArgs VoiceDetails { get; }
        public bool LogToRal { get; set; }

        /// <summary>
        /// Falls back to the command name when there is no voice result, so non-voice runs still
        /// report some text.
        /// </summary>
        public string DictatedText
        {
            get
            {
                if (VoiceDetails == null)
                {
                    return CommandName;
                }

                return VoiceDetails.DictationText;
            }
        }

        public bool IsFromRemotePress => (ExecutionSource == MacroExecutionSource.RemotePress );

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used by Construct for actions that are neither built-in commands nor macros; every
        /// property keeps its default, including LogToRal false and CommandName null.
        /// </summary>
        public MacroExecutionDetails()
        {
        }

        public MacroExecutionDetails(string commandName, CommandType type, 
            MacroExecutionSource executionSource, MacroDeviceType deviceType)
        {    
            LogToRal = true; // default: to not break any callers that try to NOT log
            CommandName = commandName;
            CommandType = type;
            ExecutionSource = executionSource;
            //save execution time in utc so that playback across different timezones works
            ExecutionTime = DateTime.Now.ToUniversalTime();
            DeviceType = deviceType;
        }

        /// <summary>
        /// Takes the command id and type from the voice result and fixes the source to VoiceCommand
        /// and the device to Voice; voiceDetails must not be null because its Command is read
        /// before the body runs.
        /// </summary>
        public MacroExecutionDetails(IResultFinalizedEventArgs voiceDetails) :
            this(voiceDetails.Command.CommandId, voiceDetails.Command.CommandType,
                MacroExecutionSource.VoiceCommand, MacroDeviceType.Voice)
        {
            VoiceDetails = voiceDetails;
        }

        /// <summary>
        /// Only MapActionBuiltInCommand and MapActionMacro give a filled-in result: a built-in
        /// command uses its CommandId with CommandType.BuiltIn, a macro its DisplayName with
        /// CommandType.Custom. isFromRemotePress picks RemotePress over UiMacroList as the source.
        /// </summary>
        public static MacroExecutionDetails Construct(MapActionBase action, MacroDeviceType deviceType,
            bool isFromRemotePress = false)
        {
            var asCommand = action as MapActionBuiltInCommand;
            var asMacro = action as MapActionMacro;

            if (asCommand == null && asMacro == null)
            {
                return new MacroExecutionDetails();
            }

            //For all practical purposes, the GUI just runs either a command or a macro 
            //Although mapping action allows for more than just these two at the time of this writing
            var source = isFromRemotePress
                ? MacroExecutionSource.RemotePress
                : MacroExecutionSource.UiMacroList;

            string commandName = "";
            CommandType commandType = CommandType.None;

            if (asCommand != null)
            {
                commandName = asCommand.CommandId;
                commandType = CommandType.BuiltIn;
            }
            else if (asMacro != null)
            {
                commandName = asMacro.DisplayName;
                commandType = CommandType.Custom;
            }
            return new MacroExecutionDetails(commandName, commandType, source, deviceType);
        }

        /// <summary>
        /// Throws when a voice-sourced instance has no voice result, as with one rebuilt from JSON;
        /// other sources without a voice result get null.
        /// </summary>
        public string GetCommandParametersIfVoiceCommand()
        {
            if (ExecutionSource == MacroExecutionSource.VoiceCommand && VoiceDetails == null)
            {
                throw new Exception("VoiceDetails not initialized for Voice Command");
            }

            if (VoiceDetails == null)
            {
                return null;
            }

            return AsyncResultExtension.getRangeTextFromJsonDetail(VoiceDetails.JsonDetail);
        }

        /// <summary>
        /// Same guard as above; non-voice instances report 0 tokens.
        /// </summary>
        public int GetNumberOfTokensFromIfVoiceCommand()
        {
            if (ExecutionSource == MacroExecutionSource.VoiceCommand && VoiceDetails == null)
            {
                throw new Exception("VoiceDetails not initialized for Voice Command");
            }

            if (VoiceDetails == null)
            {
                return 0;
            }

            return AsyncResultExtension.getNumTokensFromJsonDetail(VoiceDetails.JsonDetail);
        }

        /// <summary>
        /// Same guard; also returns null when either boundary text is missing from the detail.
        /// </summary>
        public AsyncResultWordBoundaries GetWordBoundariesIfVoiceCommand()
        {
            if (ExecutionSource == MacroExecutionSource.VoiceCommand && VoiceDetails == null)
            {
                throw new Exception("VoiceDetails not initialized for Voice Command");
            }

            if (VoiceDetails == null)
            {
                return null;
            }

            return AsyncResultExtension.getWordBoundariesFromJsonDetail(VoiceDetails.JsonDetail);
        }
        
        /// <summary>
        /// The time is written without a zone marker although it holds UTC, and the slashes and
        /// colons in the format string are replaced by the current culture's separators.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(new Dictionary<String, String>()
            {
                { "text", DictatedText ?? String.Empty},
                { "commandName", CommandName ?? String.Empty},
                { "commandType", CommandType.ToString()},
                { "executionSource", ExecutionSource.ToString()},
                { "deviceType", DeviceType.ToString()},
                { "keyboardKey", Key ?? String.Empty},
                { "buttonName", Button ?? String.Empty},
                { "time", ExecutionTime.ToString("yyyy/MM/dd HH:mm:ss") }
                                
            });
        }

        /// <summary>
        /// Reverses ToString for command name, type, source, device, key and button; ExecutionTime
        /// becomes the time of parsing and LogToRal is true. Any failure, such as a missing key or
        /// an unknown source or device name, is logged and gives null.
        /// </summary>
        public static MacroExecutionDetails GetMacroExecutionDetailsFromJson(string jsonString)
        {
            try
            {
                JObject parsedJsonString = JsonConvert.DeserializeObject<JObject>(jsonString);

                var commandName = parsedJsonString["commandName"].ToString();
                // An unknown command type does not fail: TryParse leaves it at the enum's default
                // value.
                Enum.TryParse(parsedJsonString["commandType"].ToString(), out CommandType commandType);
                var executionSource =
                    (MacroExecutionSource) Enum.Parse(typeof(MacroExecutionSource),
                        parsedJsonString["executionSource"].ToString());
                var deviceType =
                    (MacroDeviceType) Enum.Parse(typeof(MacroDeviceType), parsedJsonString["deviceType"].ToString());
                var keyboardKey = parsedJsonString["keyboardKey"].ToString();
                var buttonName = parsedJsonString["buttonName"].ToString();

                return new MacroExecutionDetails(commandName, commandType, executionSource, deviceType)
                    {Key = keyboardKey, Button = buttonName};
            }
            catch (Exception e)
            {
                _log.Error($"Failed to retrieve MacroExecutionDetails from Json: {jsonString}",e);
                return null;
            }
        }
    }
}
