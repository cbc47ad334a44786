using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Reads the command groups kept in the user setting "DD.MacroGroups.Json": a JSON array of
    /// groups, each written like a macro as arrays of one-property objects (DisplayForm, SpokenForm,
    /// WindowNames, Applications, ApplicationsBlacklist, Macros), where Macros holds macros in
    /// MacroDeSerialization's form. A group that cannot be read keeps its JSON in FailingJson.
    /// </summary>
    public static class MacroGroupDeSerialization
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static List<MacroGroup> DeSerialize(string json, ITextConversion textConversion)
        {
            var groups = new List<MacroGroup>();
            // An empty or blank setting gives an empty list rather than a parse error.
            if (string.IsNullOrWhiteSpace(json))
            {
                return groups;
            }

            // Malformed JSON throws out of DeSerialize here, because only errors inside a single
            // group are caught. Top-level entries that are not arrays are skipped.
            foreach (var group in JArray.Parse(json).OfType<JArray>())
            {
                groups.Add(DeSerializeGroup(group.ToArrayList(), textConversion));
            }
            return groups;
        }

        private static MacroGroup DeSerializeGroup(ArrayList props, ITextConversion textConversion)
        {
            try
            {
                var group = new MacroGroup();
                // Each one-property object becomes a dictionary, and the else-if chain means one
                // object sets at most one field. An object with both DisplayForm and SpokenForm
                // sets only DisplayForm. Later objects overwrite earlier ones with the same key,
                // and unknown keys are ignored.
                foreach (var prop in props.OfType<JArray>().SelectMany(p => p.OfType<JObject>()).Select(p => p.ToDictionary()))
                {
                    if (prop.ContainsKey(MacroSerializationConstants.DisplayForm))
                    {
                        group.DisplayForm = (string)prop[MacroSerializationConstants.DisplayForm];
                    }
                    else if (prop.ContainsKey(MacroSerializationConstants.SpokenForm))
                    {
                        group.SpokenForm = (string)prop[MacroSerializationConstants.SpokenForm];
                    }
                    else if (prop.ContainsKey(MacroSerializationConstants.WindowNames))
                    {
                        // A value that is not a JSON array fails this cast, and the failure
                        // discards the whole group.
                        group.WindowNames = ((JArray)prop[MacroSerializationConstants.WindowNames]).Select(n => (string)n).ToList();
                    }
                    else if (prop.ContainsKey(MacroSerializationConstants.Applications))
                    {
                        group.Applications = Applications(prop[MacroSerializationConstants.Applications]);
                    }
                    else if (prop.ContainsKey(MacroSerializationConstants.ApplicationsBlacklist))
                    {
                        group.ApplicationsBlacklist = Applications(prop[MacroSerializationConstants.ApplicationsBlacklist]);
                    }
                    else if (prop.ContainsKey(MacroSerializationConstants.Macros))
                    {
                        // Entries in Macros that are not arrays are skipped. A macro that throws
                        // during reading fails the whole group.
                        group.Macros = ((JArray)prop[MacroSerializationConstants.Macros]).OfType<JArray>()
                            .Select(m => MacroDeSerialization.DeSerializeMacro(m.ToArrayList(), textConversion)).ToList();
                    }
                }
                return group;
            }
            catch (Exception e)
            {
                _log.Error("command group deserialization failed", e);
                // Fields read before the error are not kept, and only the raw properties survive
                // in FailingJson.
                return new MacroGroup { FailingJson = props };
            }
        }

        private static List<MacroApplication> Applications(object json)
        {
            return ((JArray)json).OfType<JArray>().Select(a => MacroDeSerialization.DeserializeMacroApplication(a.ToArrayList())).ToList();
        }
    }
}
