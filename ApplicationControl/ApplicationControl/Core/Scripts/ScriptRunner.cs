/*
 * Declares the abstract contract a script engine implements, and provides ScriptSerialization to
 * convert Script objects to and from dictionary shapes for message passing. Serialize and
 * Deserialize use one dictionary keyed by Language, Code and Signature. GetJsonFromObject and
 * GetObjectFromJson use a list of three single-key dictionaries, read back from Json.NET JObject
 * values. Languages travel as strings: unlisted enum values such as AutoItV3 serialize to null,
 * and null or unknown strings read back as AutoItV3.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FDScriptingContract;
using FDScriptingContract.Interactions;
using log4net;

namespace ApplicationControl.Core.Scripts
{
    /// <summary>
    /// This type has no state or shared logic, so each subclass decides how running, stopping and
    /// result processing interact.
    /// </summary>
    public abstract class ScriptRunner
    {
        public abstract void RunMacroAction(IScript script, Dictionary<string, string> variables, IScriptUtils scriptUtils);

        public abstract void RunAppHandler(IScript script, IFieldManagerScript fieldManagerScript, IScriptUtils scriptUtils);

        public abstract void Stop();

        public abstract void ProcessResult(string fieldId, string resultDetailJson);

        /// <summary>
        /// The method name is a plain string and the arguments are an untyped params array, so
        /// matching them to a target is left to each subclass.
        /// </summary>
        public abstract void ExecuteMethod(string methodName, params Object[] parms);
    }



    /// <summary>
    /// Allows for serialization of ApplicationInterfaceLib.Scripting.Script objects
    /// </summary>
    public static class ScriptSerialization
    {
        /// <summary>
        /// These key names are shared by both dictionary formats. Renaming one breaks reading data
        /// that was written with the old name.
        /// </summary>
        private const string Language = "Language";
        private const string Code = "Code";
        private const string Signature = "Signature";
        private static readonly ILog _log =
                        LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// create a pairs of key/value for serialized instance of ApplicationInterfaceLib.Scripting.Script
        /// </summary>
        public static Dictionary<string, object> Serialize(Script script)
        {
            // A null script throws here, because no check precedes the property reads.
            return new Dictionary<string, object>
            {
                {Language, SerializeLanguage(script.Language)},
                {Code, script.Code},
                {Signature, script.Signature}
            };
        }

        /// <summary>
        /// Helper method to decouple the message passing
        /// </summary>
        /// <param name="data"> data sent from web socket </param>
        public static Script Deserialize(Dictionary<string, object> data)
        {
            // The language starts as AutoItV3 so that a missing Language key still yields a usable
            // language.
            var newScript = new Script()
            {
                Language = ScriptLanguage.AutoItV3,
            };

            // Any exception inside, such as one from a null dictionary, is logged and turned into
            // a null return, so callers must check for null.
            try
            {
                if (data.ContainsKey(Language))
                {
                    newScript.Language = DeserializeLanguage(data[Language] as string);
                }

                if (data.ContainsKey(Code))
                {
                    // The as cast yields null for a non-string value instead of throwing.
                    newScript.Code = data[Code] as string;
                }

                if (data.ContainsKey(Signature))
                {
                    newScript.Signature = data[Signature] as string;
                }

                return newScript;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        public static System.Collections.ArrayList GetJsonFromObject(IScript script)
        {
            // The list holds three separate single-entry dictionaries in the order Language, Code,
            // Signature, which is the shape GetObjectFromJson reads.
            return new System.Collections.ArrayList
            {
                new Dictionary<string, Object>
                {
                    { Language, SerializeLanguage(script.Language) },
                },
                new Dictionary<string, Object>
                {
                    { Code, script.Code },
                },
                new Dictionary<string, Object>
                {
                    { Signature, script.Signature },
                }
            };
        }

        public static IScript GetObjectFromJson(System.Collections.ArrayList props)
        {
            var csActions = new Script();
            // Elements that are not JObject values are skipped without error.
            foreach (var obj in props)
            {
                var dict = (obj as Newtonsoft.Json.Linq.JObject)?.ToDictionary();
                if (dict != null)
                {
                    // Because of the else-if chain, each dictionary sets at most one property,
                    // with Language checked first. A later dictionary with the same key overwrites
                    // an earlier one.
                    if (dict.ContainsKey(Language))
                    {
                        csActions.Language = DeserializeLanguage(dict[Language] as string);
                    }
                    else if (dict.ContainsKey(Code))
                    {
                        // This is a direct cast, so a non-string value throws
                        // InvalidCastException, and this method does not catch it.
                        csActions.Code = (string)dict[Code];
                    }
                    else if (dict.ContainsKey(Signature))
                    {
                        csActions.Signature = (string)dict[Signature];
                    }
                }
            }
            return csActions;
        }

        /// <summary>
        /// Helper to convert JS string to AppInterface corresponding representation
        /// </summary>
        private static ScriptLanguage DeserializeLanguage(string scriptLanguageStr)
        {
            // The match is exact and case-sensitive. Null or any unlisted string falls to the
            // default and returns AutoItV3.
            switch (scriptLanguageStr)
            {
                case "IEFunction":
                    return ScriptLanguage.IEFunction;
                case "JScript":
                    return ScriptLanguage.JScript;
                case "VBScript":
                    return ScriptLanguage.VBScript;
                case "CSharp":
                    return ScriptLanguage.CSharp;
                case "VBNET":
                    return ScriptLanguage.VBNET;
                default:
                    return ScriptLanguage.AutoItV3;
            }
        }

        /// <summary>
        /// Helper to convert to JS string from AppInterface enum representation
        /// </summary>
        private static string SerializeLanguage(ScriptLanguage scriptLanguage)
        {
            // AutoItV3 and any other unlisted value return null. Deserializing maps that null back
            // to AutoItV3, so AutoItV3 survives the round trip.
            switch (scriptLanguage)
            {
                case ScriptLanguage.IEFunction:
                    return "IEFunction";
                case ScriptLanguage.JScript:
                    return "JScript";
                case ScriptLanguage.VBScript:
                    return "VBScript";
                case ScriptLanguage.CSharp:
                    return "CSharp";
                case ScriptLanguage.VBNET:
                    return "VBNET";
                default:
                    return null;
            }
        }
    }
}
