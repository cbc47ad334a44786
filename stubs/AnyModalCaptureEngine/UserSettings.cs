// Stand-in for the speech engine's user settings (a speaker profile), which the tree names and does
// not hold: typed properties (string, int, float), parent ids, words and replacement rules kept in
// plain lists, and the JSON (toJson / FromJson) that the profile cache and the profile server
// stand-in keep on disk, one file per speaker:
//   { "speakerId": "...", "name": "...", "version": 1, "changeIteration": 0, "parentIds": [ ... ],
//     "properties": { "IsAdmin": "true" }, "intProperties": { "DD.enrollmentPage": 2 },
//     "floatProperties": { ... }, "words": [ { "writtenForm": ..., ... } ],
//     "replacementRules": [ { "sourceText": ..., "targetText": ... } ] }
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Interop.AnyModalCaptureCLR
{
    public class UserSettings : IUserSettings
    {
        // What getPropertyType gives.
        public const int NoProperty = 0;
        public const int StringProperty = 1;
        public const int IntProperty = 2;
        public const int FloatProperty = 3;

        private readonly object _sync = new object();
        // Each value is a string, an int or a float.
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private readonly List<IUserWord> _words = new List<IUserWord>();
        private readonly List<IReplacementRule> _rules = new List<IReplacementRule>();
        private string[] _parentIds = new string[0];

        public UserSettings(string speakerId)
        {
            this.speakerId = speakerId;
        }

        public string speakerId { get; set; }
        public string name { get; set; } = string.Empty;
        /// <summary>
        /// The profile server's count of saved versions; a save raises it.
        /// </summary>
        public int version { get; set; }
        /// <summary>
        /// Raised by every change made through this object (properties, words, rules).
        /// </summary>
        public int changeIteration { get; set; }

        public string[] parentIds
        {
            get => _parentIds;
            set => _parentIds = value ?? new string[0];
        }

        public string[] propertyNames
        {
            get
            {
                lock (_sync)
                {
                    return _properties.Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray();
                }
            }
        }

        public IUserWord[] words
        {
            get
            {
                lock (_sync)
                {
                    return _words.ToArray();
                }
            }
            set
            {
                lock (_sync)
                {
                    _words.Clear();
                    _words.AddRange(value ?? new IUserWord[0]);
                    changeIteration++;
                }
            }
        }

        public IReplacementRule[] replacementRules
        {
            get
            {
                lock (_sync)
                {
                    return _rules.ToArray();
                }
            }
            set
            {
                lock (_sync)
                {
                    _rules.Clear();
                    _rules.AddRange(value ?? new IReplacementRule[0]);
                    changeIteration++;
                }
            }
        }

        public int getPropertyType(string propName)
        {
            lock (_sync)
            {
                _properties.TryGetValue(propName, out object value);
                return value is string ? StringProperty : value is int ? IntProperty : value is float ? FloatProperty : NoProperty;
            }
        }

        public bool hasProperty(string propName) => getPropertyType(propName) == StringProperty;

        public bool hasIntProperty(string arg1) => getPropertyType(arg1) == IntProperty;

        public bool hasFloatProperty(string arg1) => getPropertyType(arg1) == FloatProperty;

        public string getProperty(string propName) => Get<string>(propName, "string");

        public int getIntProperty(string propName) => Get<int>(propName, "int");

        public float getFloatProperty(string propName) => Get<float>(propName, "float");

        /// <summary>
        /// A null value removes the property.
        /// </summary>
        public void setProperty(string propName, string propValue) => Set(propName, propValue);

        public void setIntProperty(string propName, int propValue) => Set(propName, propValue);

        public void setFloatProperty(string propName, float propValue) => Set(propName, propValue);

        /// <summary>
        /// Words are told apart by their written form: a word with the same written form is replaced.
        /// </summary>
        public void configureWord(IUserWord arg1)
        {
            lock (_sync)
            {
                int i = _words.FindIndex(w => w.writtenForm == arg1.writtenForm);
                if (i >= 0)
                {
                    _words[i] = arg1;
                }
                else
                {
                    _words.Add(arg1);
                }
                changeIteration++;
            }
        }

        public IUserWord getWord(string arg1)
        {
            lock (_sync)
            {
                return _words.Find(w => w.writtenForm == arg1);
            }
        }

        public void removeWord(string arg1)
        {
            lock (_sync)
            {
                if (_words.RemoveAll(w => w.writtenForm == arg1) > 0)
                {
                    changeIteration++;
                }
            }
        }

        public void addReplacementRule(IReplacementRule arg1)
        {
            lock (_sync)
            {
                _rules.Add(arg1);
                changeIteration++;
            }
        }

        /// <summary>
        /// Removes the rules with the same source and target text.
        /// </summary>
        public bool removeReplacementRule(IReplacementRule arg1)
        {
            lock (_sync)
            {
                bool removed = _rules.RemoveAll(r => r.sourceText == arg1.sourceText && r.targetText == arg1.targetText) > 0;
                if (removed)
                {
                    changeIteration++;
                }
                return removed;
            }
        }

        public IReplacementRule[] getReplacementRulesBySource(string arg1)
        {
            lock (_sync)
            {
                return _rules.Where(r => r.sourceText == arg1).ToArray();
            }
        }

        public IReplacementRule[] getReplacementRulesByTarget(string arg1)
        {
            lock (_sync)
            {
                return _rules.Where(r => r.targetText == arg1).ToArray();
            }
        }

        public IUserSettings deepCopy()
        {
            return FromJson(toJson());
        }

        /// <summary>
        /// Everything but the two counters (version, changeIteration) must match.
        /// </summary>
        public bool equalContent(IUserSettings arg1)
        {
            if (arg1 == null)
            {
                return false;
            }

            JsonObject mine = JsonNode.Parse(toJson()).AsObject();
            JsonObject theirs = JsonNode.Parse(arg1.toJson()).AsObject();
            foreach (JsonObject o in new[] { mine, theirs })
            {
                o.Remove("version");
                o.Remove("changeIteration");
            }
            return JsonNode.DeepEquals(mine, theirs);
        }

        /// <summary>
        /// The parent's properties, words and rules that this one lacks are added; what this one has
        /// wins. Not counted as a change.
        /// </summary>
        public void mergeParentSettings(IUserSettings arg1)
        {
            lock (_sync)
            {
                foreach (string name in arg1.propertyNames)
                {
                    if (_properties.ContainsKey(name))
                    {
                        continue;
                    }
                    if (arg1.hasProperty(name))
                    {
                        _properties[name] = arg1.getProperty(name);
                    }
                    else if (arg1.hasIntProperty(name))
                    {
                        _properties[name] = arg1.getIntProperty(name);
                    }
                    else if (arg1.hasFloatProperty(name))
                    {
                        _properties[name] = arg1.getFloatProperty(name);
                    }
                }

                foreach (IUserWord word in arg1.words)
                {
                    if (!_words.Exists(w => w.writtenForm == word.writtenForm))
                    {
                        _words.Add(PlainUserWord.FromJson(PlainUserWord.ToJson(word)));
                    }
                }

                foreach (IReplacementRule rule in arg1.replacementRules)
                {
                    if (!_rules.Exists(r => r.sourceText == rule.sourceText && r.targetText == rule.targetText))
                    {
                        _rules.Add(PlainReplacementRule.FromJson(PlainReplacementRule.ToJson(rule)));
                    }
                }
            }
        }

        public string toJson()
        {
            lock (_sync)
            {
                var strings = new JsonObject();
                var ints = new JsonObject();
                var floats = new JsonObject();
                foreach (string name in _properties.Keys.OrderBy(k => k, StringComparer.Ordinal))
                {
                    switch (_properties[name])
                    {
                        case string s: strings[name] = s; break;
                        case int i: ints[name] = i; break;
                        case float f: floats[name] = f; break;
                    }
                }

                var o = new JsonObject
                {
                    ["speakerId"] = speakerId,
                    ["name"] = name,
                    ["version"] = version,
                    ["changeIteration"] = changeIteration,
                    ["parentIds"] = new JsonArray(_parentIds.Select(id => (JsonNode)id).ToArray()),
                    ["properties"] = strings,
                    ["intProperties"] = ints,
                    ["floatProperties"] = floats,
                    ["words"] = new JsonArray(_words.Select(w => (JsonNode)PlainUserWord.ToJson(w)).ToArray()),
                    ["replacementRules"] = new JsonArray(_rules.Select(r => (JsonNode)PlainReplacementRule.ToJson(r)).ToArray()),
                };
                return o.ToJsonString();
            }
        }

        /// <summary>
        /// Reads what toJson writes; a member left out keeps its default.
        /// </summary>
        public static UserSettings FromJson(string json)
        {
            JsonObject o = JsonNode.Parse(json).AsObject();
            var settings = new UserSettings((string)o["speakerId"]);
            settings.name = (string)o["name"] ?? string.Empty;
            settings._parentIds = ((JsonArray)o["parentIds"])?.Select(n => (string)n).ToArray() ?? new string[0];

            foreach (var p in (JsonObject)o["properties"] ?? new JsonObject())
            {
                settings._properties[p.Key] = (string)p.Value;
            }
            foreach (var p in (JsonObject)o["intProperties"] ?? new JsonObject())
            {
                settings._properties[p.Key] = (int)p.Value;
            }
            foreach (var p in (JsonObject)o["floatProperties"] ?? new JsonObject())
            {
                settings._properties[p.Key] = (float)p.Value;
            }
            foreach (JsonNode w in (JsonArray)o["words"] ?? new JsonArray())
            {
                settings._words.Add(PlainUserWord.FromJson(w.AsObject()));
            }
            foreach (JsonNode r in (JsonArray)o["replacementRules"] ?? new JsonArray())
            {
                settings._rules.Add(PlainReplacementRule.FromJson(r.AsObject()));
            }

            settings.version = (int?)o["version"] ?? 0;
            settings.changeIteration = (int?)o["changeIteration"] ?? 0;
            return settings;
        }

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }

        private T Get<T>(string propName, string typeName)
        {
            lock (_sync)
            {
                if (_properties.TryGetValue(propName, out object value) && value is T typed)
                {
                    return typed;
                }
            }
            throw new AmccException($"The user settings have no {typeName} property '{propName}'.");
        }

        private void Set(string propName, object propValue)
        {
            lock (_sync)
            {
                if (propValue == null)
                {
                    _properties.Remove(propName);
                }
                else
                {
                    _properties[propName] = propValue;
                }
                changeIteration++;
            }
        }
    }

    /// <summary>
    /// A word read back from the settings JSON (or copied from another settings object).
    /// </summary>
    internal class PlainUserWord : IUserWord
    {
        private readonly List<string> _pronunciations = new List<string>();
        private readonly List<float> _costs = new List<float>();

        public bool activeForDictation { get; set; }
        public float[] costs => _costs.ToArray();
        public bool excludeMultipleCasings { get; set; }
        public bool hidden { get; set; }
        public string internalForm { get; private set; }
        public string note { get; set; }
        public string spokenForm { get; set; }
        public string wordClass { get; set; }
        public float wordCost { get; set; }
        public string writtenForm { get; set; }

        public string[] pronunciations
        {
            get => _pronunciations.ToArray();
            set
            {
                _pronunciations.Clear();
                _pronunciations.AddRange(value ?? new string[0]);
            }
        }

        public void addPronunciation(string arg1, float arg2)
        {
            _pronunciations.Add(arg1);
            _costs.Add(arg2);
        }

        public bool isActiveForDictation() => activeForDictation;

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }

        internal static JsonObject ToJson(IUserWord w)
        {
            return new JsonObject
            {
                ["writtenForm"] = w.writtenForm,
                ["spokenForm"] = w.spokenForm,
                ["internalForm"] = w.internalForm,
                ["wordClass"] = w.wordClass,
                ["wordCost"] = w.wordCost,
                ["pronunciations"] = new JsonArray((w.pronunciations ?? new string[0]).Select(p => (JsonNode)p).ToArray()),
                ["costs"] = new JsonArray((w.costs ?? new float[0]).Select(c => (JsonNode)c).ToArray()),
                ["activeForDictation"] = w.activeForDictation,
                ["excludeMultipleCasings"] = w.excludeMultipleCasings,
                ["hidden"] = w.hidden,
                ["note"] = w.note,
            };
        }

        internal static PlainUserWord FromJson(JsonObject o)
        {
            var word = new PlainUserWord
            {
                writtenForm = (string)o["writtenForm"],
                spokenForm = (string)o["spokenForm"],
                wordClass = (string)o["wordClass"],
                wordCost = (float?)o["wordCost"] ?? 0f,
                activeForDictation = (bool?)o["activeForDictation"] ?? false,
                excludeMultipleCasings = (bool?)o["excludeMultipleCasings"] ?? false,
                hidden = (bool?)o["hidden"] ?? false,
                note = (string)o["note"],
            };
            word.internalForm = (string)o["internalForm"] ?? word.writtenForm;
            word.pronunciations = ((JsonArray)o["pronunciations"])?.Select(n => (string)n).ToArray();
            word._costs.AddRange(((JsonArray)o["costs"])?.Select(n => (float)n) ?? new float[0]);
            return word;
        }
    }

    /// <summary>
    /// A replacement rule read back from the settings JSON (or copied from another settings object).
    /// </summary>
    internal class PlainReplacementRule : IReplacementRule
    {
        public bool hidden { get; set; }
        public string note { get; set; }
        public string sourceText { get; set; }
        public string targetText { get; set; }

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }

        internal static JsonObject ToJson(IReplacementRule r)
        {
            return new JsonObject
            {
                ["sourceText"] = r.sourceText,
                ["targetText"] = r.targetText,
                ["note"] = r.note,
                ["hidden"] = r.hidden,
            };
        }

        internal static PlainReplacementRule FromJson(JsonObject o)
        {
            return new PlainReplacementRule
            {
                sourceText = (string)o["sourceText"],
                targetText = (string)o["targetText"],
                note = (string)o["note"],
                hidden = (bool?)o["hidden"] ?? false,
            };
        }
    }
}
