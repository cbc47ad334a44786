// Reads the arguments of an event typed into the helper stand-in ("event NAME ARGUMENT..."), one
// per parameter of the event's member, as the helper would pass them when that happens in the
// session.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace RemoteSessionHelper
{
    public static class EventArguments
    {
        /// <summary>
        /// Words separated by spaces outside double quotes; a word in double quotes is a JSON string,
        /// and the last parameter takes the rest of the line as it stands (a JSON state needs no
        /// quotes). Each is converted to its parameter's type: text as it is (a bare null is none),
        /// an enum by its name, anything else as JSON (a number, true or false, ["a","b"]). Throws
        /// when one is missing or cannot be converted.
        /// </summary>
        public static object[] Read(string text, ParameterInfo[] parameters)
        {
            var values = new object[parameters.Length];
            int at = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                while (at < text.Length && text[at] == ' ') at++;
                if (at == text.Length)
                {
                    throw new ArgumentException("expected " + string.Join(" ", parameters.Select(p => p.Name.ToUpperInvariant())));
                }
                int end = at;
                for (bool inQuotes = false; end < text.Length && (inQuotes || text[end] != ' '); end++)
                {
                    if (text[end] == '\\') end++;
                    else if (text[end] == '"') inQuotes = !inQuotes;
                }
                bool quoted = text[at] == '"';
                end = i == parameters.Length - 1 && !quoted ? text.Length : Math.Min(end, text.Length);
                string word = text.Substring(at, end - at).TrimEnd();
                word = quoted ? JsonConvert.DeserializeObject<string>(word) : word;
                at = end;
                Type type = parameters[i].ParameterType;
                values[i] = type == typeof(string) ? (quoted || word != "null" ? word : null) : type.IsEnum ? Enum.Parse(type, word, true) : JsonConvert.DeserializeObject(word, type);
            }
            return values;
        }
    }
}
