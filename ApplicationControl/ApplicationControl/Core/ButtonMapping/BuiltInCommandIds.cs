/*
 * Keeps one shared map from each built-in command id to its localized phrasings. The map is loaded
 * once from localization keys under BuiltInCommands. and can be extended at runtime. Lookups go
 * both ways: from an id to its phrasings, or from a phrasing back to its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationControl.Core.ButtonMapping
{
  public class BuiltInCommandIds
  {
    static BuiltInCommandIds()
    {
      BuiltInCommands = ResourceManagement.Localization.GetInstance().GetMatchingKeys("BuiltInCommands.");
      
      CommandIds = new Dictionary<string, List<string>>();
      foreach (string builtInCommandId in BuiltInCommands)
      {
        // The lowercase prefix builtincommands. is removed and the rest is uppercased, so
        // builtincommands.select_all yields SELECT_ALL; Add throws if two keys end up equal.
        CommandIds.Add(builtInCommandId.Replace("builtincommands.", "").ToUpper(), GetResourceValues(builtInCommandId));
      }
    }

    /// <summary>
    /// An entry whose key already exists is replaced rather than merged, so the supplied phrasings
    /// override the localized list.
    /// </summary>
    public static void AddCommandIds(Dictionary<string, List<string>> commandIds)
    {
      foreach (var kvp in commandIds)
      {
        if (CommandIds.ContainsKey(kvp.Key))
        {
          CommandIds[kvp.Key] = kvp.Value;
        }
        else
        {
          CommandIds.Add(kvp.Key, kvp.Value);
        }
      }
    }

    public static string GetKey(string resourceValue)
    {
      var result = CommandIds.FirstOrDefault(kvp => kvp.Value.Exists(v => v.Equals(resourceValue, System.StringComparison.OrdinalIgnoreCase)));
      // KeyValuePair is a struct, so a failed search is detected by comparing the result with the
      // default pair, and null is returned. Matching ignores case, and the first id with that
      // phrasing wins.
      return result.Equals(default(KeyValuePair<string, List<string>>)) ? null : result.Key;
    }

    public static bool ContainsKeyForValue(string resourceValue)
    {
      // Unlike GetKey, this comparison is case-sensitive.
      return CommandIds.Any(kvp => kvp.Value.Exists(v => v == resourceValue));
    }

    public static List<string> GetResourceValues(string resourceKey)
    {
      var resourceValue = ResourceManagement.Localization.Get(resourceKey);
      // A missing resource yields an empty list rather than null.
      return resourceValue?.Split('|').ToList() ?? new List<string>();
    }

    public static List<List<string>> GetBuiltInCommandValues()
    {
      return CommandIds.Values.ToList();
    }

    public static string GetFirstValue(string commandIdKey)
    {
      var values = GetValues(commandIdKey);
      return values.Any() ? values[0] : string.Empty;
    }

    public static List<string> GetValues(string commandIdKey)
    {
      return CommandIds.ContainsKey(commandIdKey) ? CommandIds[commandIdKey] : new List<string>(); 
    }

    public static string[] GetKeys()
    {
      return CommandIds.Keys.ToArray();
    }

    public static Dictionary<string, List<string>> Get()
    {
      // Returns the live dictionary itself, so callers' changes are seen by every other lookup.
      return CommandIds;
    }

    private static IEnumerable<string> BuiltInCommands { get; }

    private static readonly Dictionary<string, List<string>> CommandIds;

  }
}
