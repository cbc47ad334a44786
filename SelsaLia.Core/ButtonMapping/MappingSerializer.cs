using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using HidControl;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaLia.Core.ButtonMapping.Triggers;

namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// Reads and writes the button mappings kept in the user setting "DD.Shortcuts": a JSON array
    /// with one object per mapping, {"Trigger": {"Type": ..., "Key" (the FdKey as a number) or "Button": ...}, "Action":
    /// {"Type": ..., ...}}. Action types are the actions' BackwardCompatableType names. A mapping
    /// that cannot be read keeps its JSON in FailingJson and is written back as it was.
    /// </summary>
    public static class MappingSerializer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string Serialize(List<Mapping> mappings)
        {
            var array = new JArray();
            foreach (var mapping in mappings)
            {
                if (mapping.DeserializationFailed)
                {
                    // FailingJson was stored without whitespace, so the item is written back with
                    // the same content.
                    array.Add(JToken.Parse(mapping.FailingJson));
                    continue;
                }

                var item = new JObject
                {
                    ["Trigger"] = SerializeTrigger(mapping.Trigger),
                    ["Action"] = SerializeAction(mapping.Action)
                };
                // Written only when true; Deserialize reads a missing value as false.
                // InheritedFrom and LockData are not written.
                if (mapping.IsLocalShadow)
                {
                    item["IsLocalShadow"] = true;
                }
                array.Add(item);
            }

            return array.ToString(Formatting.None);
        }

        /// <summary>
        /// An empty or missing setting gives no mappings.
        /// </summary>
        public static List<Mapping> Deserialize(string json)
        {
            var mappings = new List<Mapping>();
            // Malformed text or a non-array throws from JArray.Parse outside the per-item catch,
            // so the whole read fails.
            if (string.IsNullOrWhiteSpace(json))
            {
                return mappings;
            }

            foreach (var item in JArray.Parse(json))
            {
                // Each item is read on its own, so one bad mapping keeps its place as FailingJson
                // and the others still load. Find's first-wins order and the written order stay
                // the same.
                try
                {
                    mappings.Add(new Mapping
                    {
                        Trigger = DeserializeTrigger((JObject)item["Trigger"]),
                        Action = DeserializeAction((JObject)item["Action"]),
                        IsLocalShadow = (bool?)item["IsLocalShadow"] ?? false
                    });
                }
                catch (Exception e)
                {
                    _log.Error($"unreadable button mapping {item}", e);
                    mappings.Add(new Mapping { FailingJson = item.ToString(Formatting.None) });
                }
            }

            return mappings;
        }

        private static JObject SerializeTrigger(MapTriggerBase trigger)
        {
            // The TriggerDeviceType member name is stored and parsed back by name, so renaming a
            // member makes stored mappings unreadable.
            var json = new JObject { ["Type"] = trigger.DeviceType.ToString() };
            switch (trigger)
            {
                case MapTriggerKeyboard keyboard:
                    // The FdKey is stored by numeric value, so changing FdKey values changes which
                    // key a stored mapping means.
                    json["Key"] = (long)keyboard.Key.Key;
                    break;
                case MapTriggerSpeechmike speechmike:
                    // Buttons are stored by enum member name, not by number.
                    json["Button"] = speechmike.Button.ToString();
                    break;
                case MapTriggerPedal pedal:
                    json["Button"] = pedal.Button.ToString();
                    break;
                case MapTriggerHandControl handControl:
                    json["Button"] = handControl.Button.ToString();
                    break;
                case MapTriggerMobile mobile:
                    json["Button"] = mobile.Button.ToString();
                    break;
            }
            return json;
        }

        private static MapTriggerBase DeserializeTrigger(JObject json)
        {
            // Enum.Parse is case-sensitive and throws on an unknown name. It also accepts a
            // numeric string, even one with no named member.
            var type = (TriggerDeviceType)Enum.Parse(typeof(TriggerDeviceType), (string)json["Type"]);
            switch (type)
            {
                case TriggerDeviceType.KEYBOARD:
                    return new MapTriggerKeyboard(new VirtualKey((FdKey)(long)json["Key"]));
                case TriggerDeviceType.SPEECHMIKE:
                    return new MapTriggerSpeechmike(ParseButton(json));
                case TriggerDeviceType.FOOTPEDAL:
                    return new MapTriggerPedal(ParseButton(json));
                case TriggerDeviceType.HANDCONTROL:
                    return new MapTriggerHandControl(ParseButton(json));
                case TriggerDeviceType.MOBILE:
                    // Mobile buttons parse as MobileButton; the other devices use HidButton.
                    return new MapTriggerMobile((MobileButton)Enum.Parse(typeof(MobileButton), (string)json["Button"]));
                default:
                    // Caught in Deserialize, which keeps the item as FailingJson.
                    throw new FormatException($"unknown trigger type {type}");
            }
        }

        private static HidButton ParseButton(JObject json)
        {
            return (HidButton)Enum.Parse(typeof(HidButton), (string)json["Button"]);
        }

        private static JObject SerializeAction(MapActionBase action)
        {
            switch (action)
            {
                case MapActionBuiltInCommand command:
                    return new JObject
                    {
                        ["Type"] = MapActionBuiltInCommand.BackwardCompatableType,
                        ["CommandId"] = command.OriginalCommandId,
                        ["CommandParameter"] = command.CommandParameter
                    };
                case MapActionKeyPress keyPress:
                    return new JObject
                    {
                        ["Type"] = MapActionKeyPress.BackwardCompatableType,
                        ["Keys"] = new JArray(keyPress.VirtualKeys?.Select(k => (long)k.Key) ?? Enumerable.Empty<long>())
                    };
                case MapActionMacro macro:
                    return new JObject
                    {
                        ["Type"] = MapActionMacro.BackwardCompatableType,
                        ["Name"] = macro.DisplayName
                    };
                case MapActionRecording recording:
                    return new JObject
                    {
                        ["Type"] = MapActionRecording.BackwardCompatableType,
                        ["RecordingGroup"] = recording.RecordingGroup.ToString(),
                        ["RecordingBehavior"] = recording.RecordingBehavior.ToString(),
                        ["DeviceType"] = recording.DeviceType.ToString()
                    };
                default:
                    // A null action, MapActionNone, or any unknown action is written as None.
                    return new JObject { ["Type"] = MapActionNone.BackwardCompatableType };
            }
        }

        private static MapActionBase DeserializeAction(JObject json)
        {
            var type = (string)json["Type"];
            // An exact string match against the BackwardCompatableType constants, which form the
            // stored format.
            switch (type)
            {
                case MapActionBuiltInCommand.BackwardCompatableType:
                    // A missing CommandId or CommandParameter reads as null.
                    return new MapActionBuiltInCommand((string)json["CommandId"], (string)json["CommandParameter"]);
                case MapActionKeyPress.BackwardCompatableType:
                    // A missing "Keys" throws, and the item is kept as unreadable.
                    return new MapActionKeyPress(json["Keys"].Select(k => new VirtualKey((FdKey)(long)k)).ToList());
                case MapActionMacro.BackwardCompatableType:
                    return new MapActionMacro((string)json["Name"]);
                case MapActionRecording.BackwardCompatableType:
                    return new MapActionRecording(
                        (RecordingDeviceType)Enum.Parse(typeof(RecordingDeviceType), (string)json["DeviceType"]),
                        (RecordingGroup)Enum.Parse(typeof(RecordingGroup), (string)json["RecordingGroup"]),
                        (RecordingBehavior)Enum.Parse(typeof(RecordingBehavior), (string)json["RecordingBehavior"]));
                case MapActionNone.BackwardCompatableType:
                    return new MapActionNone();
                default:
                    throw new FormatException($"unknown action type {type}");
            }
        }
    }
}
