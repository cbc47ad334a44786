using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core.DataSets;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Scripts;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using Newtonsoft.Json;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Writes command groups into the form MacroGroupDeSerialization and MacroDeSerialization read
    /// (the user setting "DD.MacroGroups.Json"): each group, macro and action as an array holding
    /// an array of one-property objects; an action starts with its ClassFullName. What could not be
    /// read is written back as it was read (FailingJson).
    /// </summary>
    public static class MacroGroupSerialization
    {
        public static string Serialize(IEnumerable<MacroGroup> groups)
        {
            // The result is a JSON array of groups. Each group is a one-element array that holds
            // its list of one-property objects.
            return JsonConvert.SerializeObject(groups.Select(SerializeGroup).ToList());
        }

        private static object SerializeGroup(MacroGroup group)
        {
            // A group that could not be read is written back as its FailingJson, so saving keeps
            // it exactly as it was read.
            if (group.DeserializationFailed)
            {
                return group.FailingJson;
            }

            // DisplayForm is always first. The availability lists below are left out when they are
            // null or empty.
            var props = new List<object> { Prop(MacroSerializationConstants.DisplayForm, group.DisplayForm) };
            if (group.WindowNames != null && group.WindowNames.Any())
            {
                props.Add(Prop(MacroSerializationConstants.WindowNames, group.WindowNames));
            }
            if (group.Applications != null && group.Applications.Any())
            {
                props.Add(Prop(MacroSerializationConstants.Applications, group.Applications.Select(SerializeApplication).ToList()));
            }
            if (group.ApplicationsBlacklist != null && group.ApplicationsBlacklist.Any())
            {
                props.Add(Prop(MacroSerializationConstants.ApplicationsBlacklist, group.ApplicationsBlacklist.Select(SerializeApplication).ToList()));
            }
            // Macros is always written, even as an empty array.
            props.Add(Prop(MacroSerializationConstants.Macros, group.Macros.Select(SerializeMacro).ToList()));
            return new List<object> { props };
        }

        public static object SerializeMacro(Macro macro)
        {
            if (macro.DeserializationFailed)
            {
                return macro.FailingJson;
            }

            // The id is written first, as a string. The boolean flags further down are always
            // written, while the optional texts and lists are left out when empty.
            var props = new List<object>
            {
                Prop(MacroSerializationConstants.Guid, macro.MacroID.ToString()),
                Prop(MacroSerializationConstants.DisplayForm, macro.DisplayForm),
            };
            if (!string.IsNullOrEmpty(macro.Description))
            {
                props.Add(Prop(MacroSerializationConstants.Description, macro.Description));
            }
            if (!string.IsNullOrEmpty(macro.Grammar))
            {
                props.Add(Prop(MacroSerializationConstants.Grammar, macro.Grammar));
            }
            props.Add(Prop(MacroSerializationConstants.Action, SerializeAction(macro.Action)));
            props.Add(Prop(MacroSerializationConstants.DoNotRequirePauses, macro.DoNotRequirePauses));
            props.Add(Prop(MacroSerializationConstants.RemoteExecutionEnabled, macro.RemoteExecutionEnabled));
            if (macro.DataSetsUsed != null && macro.DataSetsUsed.Any())
            {
                props.Add(Prop(MacroSerializationConstants.DataSets, macro.DataSetsUsed.Select(SerializeDataSet).ToList()));
            }
            if (macro.WindowNames != null && macro.WindowNames.Any())
            {
                props.Add(Prop(MacroSerializationConstants.WindowNames, macro.WindowNames));
            }
            if (macro.Applications != null && macro.Applications.Any())
            {
                props.Add(Prop(MacroSerializationConstants.Applications, macro.Applications.Select(SerializeApplication).ToList()));
            }
            if (macro.ApplicationsBlacklist != null && macro.ApplicationsBlacklist.Any())
            {
                props.Add(Prop(MacroSerializationConstants.ApplicationsBlacklist, macro.ApplicationsBlacklist.Select(SerializeApplication).ToList()));
            }
            // The key is AvailableWithGroup, but its value is AvailabilityFromGroup; the key name
            // differs from the property name.
            props.Add(Prop(MacroSerializationConstants.AvailableWithGroup, macro.AvailabilityFromGroup));
            props.Add(Prop(MacroSerializationConstants.IsHidden, macro.IsHidden));
            props.Add(Prop(MacroSerializationConstants.AvailableOnMobileWasMigrated, macro.AvailableOnMobileWasMigrated));
            if (macro.Variables != null && macro.Variables.Any())
            {
                props.Add(Prop(MacroSerializationConstants.Variables, macro.Variables));
            }
            return new List<object> { props };
        }

        private static object SerializeApplication(MacroApplication app)
        {
            // An application is written back as read whenever it has FailingJson; no
            // DeserializationFailed flag is checked.
            if (app.FailingJson != null)
            {
                return app.FailingJson;
            }

            var props = new List<object>
            {
                Prop(MacroSerializationConstants.ApplicationId, app.Id),
                Prop(MacroSerializationConstants.ApplicationDisplayText, app.DisplayText),
                Prop(MacroSerializationConstants.ApplicationIsMobile, app.IsMobile),
            };
            // Unlike the group and macro lists, these are written whenever they are non-null, even
            // when empty.
            if (app.ProcessNames != null)
            {
                props.Add(Prop(MacroSerializationConstants.ApplicationProcessNames, app.ProcessNames));
            }
            if (app.WindowTitles != null)
            {
                props.Add(Prop(MacroSerializationConstants.ApplicationWindowTitles, app.WindowTitles));
            }
            return new List<object> { props };
        }

        private static object SerializeDataSet(DataSet dataSet)
        {
            if (dataSet.FailingJson != null)
            {
                return dataSet.FailingJson;
            }

            // A data set is a plain object, not the array of one-property objects, and its keys
            // come from DataSetDeSerialization. Each value is written as its own FailingJson when
            // it has one, else as Value and ExtraValue.
            return new Dictionary<string, object>
            {
                { DataSetDeSerialization.Name, dataSet.Name },
                { DataSetDeSerialization.Values, dataSet.Values.Select(v => (object)v.FailingJson ?? new Dictionary<string, object> { { DataSetDeSerialization.Value, v.Value }, { DataSetDeSerialization.ExtraValue, v.ExtraData } }).ToList() },
            };
        }

        /// <summary>
        /// An action as [ {ClassFullName}, [ props ] ]; a sequence holds its actions in one array
        /// and key presses their key names in one array.
        /// </summary>
        public static object SerializeAction(IMacroAction action)
        {
            if (action is ActionFailed failed)
            {
                return failed.FailingJson;
            }

            var props = new List<object>();
            // Cases are tried in order, so a type that matches more than one case is written by
            // the first one it matches.
            switch (action)
            {
                case ActionSequence sequence:
                    // A sequence's actions go in as one nested array, not as a named property.
                    // This recurses, so nested sequences give nested arrays.
                    props.Add(sequence.Actions.Select(SerializeAction).ToList());
                    break;
                case ActionBuiltInCommand command:
                    props.Add(Prop("CommandId", command.CommandId));
                    props.Add(Prop("CommandText", command.CommandParameter));
                    break;
                case ActionComment comment:
                    props.Add(Prop("Comment", comment.Comment));
                    break;
                case ActionInsertText_Legacy text:
                    props.Add(Prop("Text", text.Text));
                    break;
                case ActionText text:
                    props.Add(Prop("PlainText", text.PlainText));
                    props.Add(Prop("RtfText", text.RtfText));
                    // The format is written as its integer value, not its name.
                    props.Add(Prop("Format", (int)text.Format));
                    // The text's UnknownProperties follow the known ones, each as its own
                    // one-property object.
                    props.AddRange(text.UnknownProperties.Select(p => Prop(p.Key, p.Value)));
                    break;
                case ActionWait wait:
                    props.Add(Prop("TimeInMs", wait.TimeInMilliseconds));
                    props.Add(Prop("TimeInSec", wait.TimeInSecondsForWindow));
                    props.Add(Prop("WindowTitle", wait.WindowTitles));
                    props.Add(Prop("FailWhenWindowNotFound", wait.FailWhenWindowNotFound));
                    // Here Type is written as a number, while the mouse and window actions write
                    // their Type as its name.
                    props.Add(Prop("Type", (long)wait.Type));
                    break;
                case ActionPressKeys keys:
                    var converter = new FdKeyConverter();
                    // Keys go in as one array of invariant key names from FdKeyConverter, not as
                    // properties.
                    props.Add(keys.Keys.Select(k => converter.ConvertToInvariantString(k)).ToList());
                    break;
                case ActionMouse mouse:
                    props.Add(Prop("Type", mouse.Type.ToString()));
                    props.Add(Prop("X", mouse.X));
                    props.Add(Prop("Y", mouse.Y));
                    props.Add(Prop("OriginalWindowWidth", mouse.OriginalWindowWidth));
                    props.Add(Prop("OriginalWindowHeight", mouse.OriginalWindowHeight));
                    props.Add(Prop("Origin", mouse.Origin.ToString()));
                    break;
                case ActionWindow window:
                    props.Add(Prop("Type", window.Type.ToString()));
                    props.Add(Prop("WindowTitle", window.WindowTitle));
                    break;
                case ActionFunction function:
                    props.Add(Prop("FunctionName", function.FunctionName));
                    break;
                case ActionMenu menu:
                    props.Add(Prop("SelectMenuItems", menu.SelectMenuItems));
                    break;
                case ActionScript script:
                    // The script's JSON object is added as it is, without a property name.
                    props.Add(ScriptSerialization.GetJsonFromObject(script.Script));
                    break;
            }

            // Every ActionBase except sequences and comments ends with ParameterName and
            // ParameterValue. A type not listed above gets only these two, or an empty list if it
            // is not an ActionBase.
            if (action is ActionBase actionBase && !(action is ActionSequence) && !(action is ActionComment))
            {
                props.Add(Prop(MacroSerializationConstants.ParameterName, actionBase.ParameterName));
                props.Add(Prop(MacroSerializationConstants.ParameterValue, actionBase.ParameterValue));
            }

            // ClassFullName is the runtime type's full name, so renaming or moving an action class
            // changes what is written. An action is written as [ {"ClassFullName": name}, [
            // {prop}, ... ] ].
            return new List<object> { Prop(MacroSerializationConstants.ClassFullName, action.GetType().FullName), props };
        }

        private static Dictionary<string, object> Prop(string name, object value)
        {
            // Each property is its own single-entry dictionary, so it serializes as {"name":
            // value}.
            return new Dictionary<string, object> { { name, value } };
        }
    }
}
