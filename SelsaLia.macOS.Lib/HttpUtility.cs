/*
 * Parses URL query strings into a string dictionary without depending on System.Web. The text is
 * HTML-decoded, then split on '&', and each name and value is URL-decoded; the connection handler
 * uses it to read the pid and version values of a new WebSocket connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace SelsaLia.macOS.Lib
{
    public sealed class HttpUtility
    {
        /// <summary>
        /// Gives the parsed result a query-string ToString, such as "pid=123&amp;version=2"; values
        /// are written as stored, not re-encoded.
        /// </summary>
        private sealed class HttpQSCollection : Dictionary<string, string>
        {
            public override string ToString()
            {
                if (base.Count == 0)
                {
                    return "";
                }
                StringBuilder stringBuilder = new StringBuilder();
                foreach (string key in base.Keys)
                {
                    stringBuilder.AppendFormat("{0}={1}&", key, base[key]);
                }
                if (stringBuilder.Length > 0)
                {
                    // Drops the trailing '&' left after the last pair.
                    stringBuilder.Length--;
                }
                return stringBuilder.ToString();
            }
        }

        public static Dictionary<string, string> ParseQueryString(string query)
        {
            return ParseQueryString(query, Encoding.UTF8);
        }

        public static Dictionary<string, string> ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            // Both an empty string and a lone "?" give an empty collection instead of an error.
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
            {
                return new HttpQSCollection();
            }
            if (query[0] == '?')
            {
                query = query.Substring(1);
            }
            HttpQSCollection httpQSCollection = new HttpQSCollection();
            ParseQueryString(query, encoding, httpQSCollection);
            return httpQSCollection;
        }

        internal static void ParseQueryString(string query, Encoding encoding, Dictionary<String, String> result)
        {
            if (query.Length == 0)
            {
                return;
            }

            // HTML decoding comes first, so "&amp;" in the input becomes '&' and acts as a pair
            // separator.
            string decoded = WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;
            while (namePos <= decodedLength)
            {
                int valuePos = -1;
                int separatorPos = -1;
                for (int i = namePos; i < decodedLength; i++)
                {
                    // Only the first '=' of a pair splits name from value, so "a=b=c" gives name
                    // "a" and value "b=c".
                    if (valuePos == -1 && decoded[i] == '=')
                    {
                        valuePos = i + 1;
                    }
                    else if (decoded[i] == '&')
                    {
                        separatorPos = i;
                        break;
                    }
                }
                if (first)
                {
                    first = false;
                    // Skips one more leading '?' in the first pair, so "??a=1" still gives name
                    // "a".
                    if (decoded[namePos] == '?')
                    {
                        namePos++;
                    }
                }
                string name;
                if (valuePos == -1)
                {
                    // A pair without '=' has no name, and its value is parsed but never stored.
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    name = WebUtility.UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1));
                }
                if (separatorPos < 0)
                {
                    // The last pair runs to the end of the text, and namePos -1 ends the loop
                    // after storing it. For "a=1&", a final empty pass stores nothing.
                    namePos = -1;
                    separatorPos = decoded.Length;
                }
                else
                {
                    namePos = separatorPos + 1;
                }
                string value = WebUtility.UrlDecode(decoded.Substring(valuePos, separatorPos - valuePos));
                if (name != null)
                {
                    // A repeated name keeps the value of its last occurrence.
                    result[name] = value;
                }
                if (namePos == -1)
                {
                    break;
                }
            }
        }
    }
}
