/*
 * Extension helpers that take the first ("best") alternative of a recognizer result and pull
 * fields out of its JSON detail string. Most helpers deserialize the detail into a string-keyed
 * dictionary and look up one key, returning null, 0, -1 or a fixed default when the detail or key
 * is missing. Tag lookups instead scan a "tags" array for "name=value" entries. Token helpers read
 * the "tokensWithTimeStamps" array, whose entries are per-token arrays with the end time at index
 * 2 and, where present, a confidence object at index 6. Each call parses the detail again, so
 * nothing is kept between calls.
 */
using System.Collections.Generic;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using log4net;
using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using ApplicationControl.Core.DictationTarget;
using IAsyncResult = Interop.AnyModalCaptureCLR.IAsyncResult;

namespace ApplicationControl.Core.Extensions
{
    public static class AsyncResultExtension
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Index 0 is taken as the best alternative, so this assumes the result has at least one
        /// alternative; GetTextWithoutError is the variant that checks for none.
        /// </summary>
        public static IAsyncResultAlternative getBestAlternative(this IAsyncResult result_)
        {
            return result_.resultAlternatives[0];
        }

        public static string getBestAlternativeDetail(this IAsyncResult result_)
        {
            return result_.resultAlternatives[0].detail;
        }

        public static AsyncResultAlternativeData GetBestAlternativeData(this IAsyncResult result)
        {
            return new AsyncResultAlternativeData(result.getBestAlternative());
        }

        public static bool isPartial(this IAsyncResult result)
        {
            return result.getBestAlternative().isPartial();
        }

        /// <summary>
        /// An alternative counts as partial only when its field type equals "PARTIAL" exactly, case
        /// included.
        /// </summary>
        public static bool isPartial(this IAsyncResultAlternative alt)
        {
            return (alt.fieldType == "PARTIAL");
        }

        /// <summary>
        /// Returns an empty string rather than null when there are no alternatives or the best one
        /// has no text, so callers can use the result directly.
        /// </summary>
        public static string GetTextWithoutError(this IAsyncResult result)
        {
            IAsyncResultAlternative[] alternatives = result.resultAlternatives;
            if (alternatives == null || alternatives.Length == 0)
            {
                return "";
            }

            return alternatives[0].text ?? "";
        }

        public static string GetPronFromJsonDetail(string detail)
        {
            return getStringValueFromJsonDetail(detail, "insts");
        }

        public static string GetCommandIdFromJsonDetail(this string detail)
        {
            return getStringValueFromJsonDetail(detail, "commandId");
        }

        public static string GetMacroIdFromJsonDetailTags(this string detail)
        {
            return getStringValueFromJsonDetailTags(detail, "macroId");
        }

        public static string GetEmbeddedMacroIdFromJsonDetailTags(this string detail)
        {
            return getStringValueFromJsonDetailTags(detail, "embeddedMacroId");
        }

        /// <summary>
        /// "$value" is looked up as a literal top-level key of the detail object.
        /// </summary>
        public static string getValueFromJsonDetail(this string detail)
        {
            return getStringValueFromJsonDetail(detail, "$value");
        }

        public static string getRangeTextFromJsonDetail(string detail)
        {
            if (detail == null)
            {
                return null;
            }
            return getStringValueFromJsonDetail(detail, "rangeText");
        }

        /// <summary>
        /// Both "fromText" and "toText" must be present and non-empty; if either is missing the
        /// method returns null rather than a half-filled boundaries object.
        /// </summary>
        public static AsyncResultWordBoundaries getWordBoundariesFromJsonDetail(string detail)
        {
            if (detail == null)
            {
                return null;
            }

            string fromText = getStringValueFromJsonDetail(detail, "fromText");
            string toText = getStringValueFromJsonDetail(detail, "toText");
            if (string.IsNullOrEmpty(fromText) || string.IsNullOrEmpty(toText))
            {
                return null;
            }

            return new AsyncResultWordBoundaries(fromText, toText);

        }
        #region JSON_PARSE

        /// <summary>
        /// Each inner array of "tokensWithTimeStamps" becomes one AsyncResultToken, e.g.
        /// [["ONE",0,720],["TWO",720,1200]] yields two tokens.
        /// </summary>
        public static AsyncResultToken[] GetTokensFromJsonDetail(this string detail)

        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("tokensWithTimeStamps"))
            {
                return null;
            }

            // The as-cast yields null when the key holds a non-array value such as a string, so
            // the method returns null instead of throwing.
            JArray tokenDetails = parsedJsonStr["tokensWithTimeStamps"] as JArray;
            if (tokenDetails == null)
            {
                return null;
            }

            ArrayList tokens = tokenDetails.ToObject<ArrayList>();
            List<AsyncResultToken> asyncResultTokens = new List<AsyncResultToken>();
            foreach (object tokenObj in tokens)
            {
                // Each element is cast directly to JArray, so an element that is not itself an
                // array throws InvalidCastException.
                ArrayList tokenObjDetails = ((JArray)tokenObj).ToObject<ArrayList>();
                if (tokenObjDetails != null)
                {
                    AsyncResultToken asyncResultToken = new AsyncResultToken(tokenObjDetails);
                    asyncResultTokens.Add(asyncResultToken);
                }
            }
            // An empty source array gives an empty array, not null; null is returned only for a
            // missing key or a non-array value.
            return asyncResultTokens.ToArray();
        }

        public static int getNumTokensFromJsonDetail(string detail)
        {
            // A null detail counts as zero tokens, and the helper also gives 0 for a missing key.
            if (detail == null) return 0;
            return getIntValueFromJsonDetail(detail, "numTokens");
        }

        /// <summary>
        /// Shared lookup behind most string helpers: deserializes the whole detail and casts the
        /// value to string. A null detail or missing key gives null, while a present non-string
        /// value, such as a number or nested object, makes the cast throw.
        /// </summary>
        public static string getStringValueFromJsonDetail(this string detail, string propertyName)
        {
            if (detail == null)
            {
                return null;
            }

            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey(propertyName))
            {
                return null;
            }

            var value = parsedJsonStr[propertyName];
            return (string)value;
        }

        /// <summary>
        /// Returns the text after "name=" in the first matching entry of the "tags" array, e.g.
        /// name "macroId" with tags ["macroId=42","x=1"] gives "42". Returns null when no tag
        /// matches or there is no "tags" key.
        /// </summary>
        public static string getStringValueFromJsonDetailTags(string detail, string variableName)
        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            
             ArrayList tagListArray =
                (parsedJsonStr != null && parsedJsonStr.ContainsKey("tags"))
                    ? JArrayExtensions.ToArrayList((JArray)parsedJsonStr["tags"])
                    : (new ArrayList());

            foreach (string tag in tagListArray)
            {
                // The '=' is part of the prefix, so "macroId" does not match a tag such as
                // "macroIdOld=5".
                String equalString = variableName + $"=";
                if (tag.StartsWith(equalString))
                {
                    return tag.Substring(equalString.Length);
                }
            }

            return null;
        }

        public static int getIntValueFromJsonDetail(string detail, string propertyName)
        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey(propertyName))
            {
                return 0;
            }

            // The value is converted through its string form, so both a JSON number 7 and a JSON
            // string "7" give 7; a non-integer such as 7.5 makes int.Parse throw.
            return int.Parse((parsedJsonStr[propertyName]).ToString());
        }

        public static List<int> getLeftQuotesFromJsonDetail(string detail)
        {
            return getQuotesFromJsonDetail(detail, "left");
        }

        public static List<int> getRightQuotesFromJsonDetail(string detail)
        {
            return getQuotesFromJsonDetail(detail, "right");
        }

        public static List<int> getUnknownQuotesFromJsonDetail(string detail)
        {
            return getQuotesFromJsonDetail(detail, "unk");
        }

        public static string GetActiveGroupFromJsonDetail(string detail)
        {
            return getStringValueFromJsonDetail(detail, "activeGroup");
        }

        /// <summary>
        /// The key is built from side, e.g. "left" reads "leftQuotes" and "unk" reads "unkQuotes";
        /// each position is parsed into an int through its string form. A missing key and an empty
        /// array both return null, never an empty list.
        /// </summary>
        public static List<int> getQuotesFromJsonDetail(string detail, string side)
        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(detail);
            // The empty-JArray branch only produces an empty ArrayList, which leads to the null
            // return below.
            ArrayList quotesList = (parsedJsonStr != null && parsedJsonStr.ContainsKey($"{side}Quotes"))
                ? ((JArray)parsedJsonStr[$"{side}Quotes"]).ToObject<ArrayList>()
                : (new JArray()).ToObject<ArrayList>();
            if (quotesList.Count > 0)
            {
                List<int> quotes = new List<int>();
                foreach (var quotePos in quotesList)
                {
                    quotes.Add(int.Parse(quotePos.ToString()));
                }

                return quotes;
            }

            return null;
        }

        /// <summary>
        /// A missing key, or a detail that deserializes to null, counts as complete; a present
        /// value must be a JSON boolean or the unboxing cast throws.
        /// </summary>
        public static bool isPhraseComplete(IAsyncResultAlternative alt)
        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(alt.detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("isPhraseComplete"))
            {
                return true;
            }

            return (bool)parsedJsonStr["isPhraseComplete"];
        }

        /// <summary>
        /// Defaults the opposite way to isPhraseComplete: a missing key means no endpoint was
        /// detected.
        /// </summary>
        public static bool isEndpointDetected(IAsyncResultAlternative alt)
        {
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(alt.detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("isEndpointDetected"))
            {
                return false;
            }

            return (bool)parsedJsonStr["isEndpointDetected"];
        }

        /// <summary>
        /// retrieve the wakeword start time in milliseconds since epoch to correct the timstamps in the result.
        /// </summary>
        /// <param name="alt"></param>
        /// <returns></returns>
        public static long GetWakeWordStartTimeInMs(this IAsyncResultAlternative alt)
        {
            // Returns -1 when the key is absent; the value is unboxed as long, which matches how
            // Json.NET stores JSON integers in an object dictionary, so a fractional value would
            // make the cast throw.
            Dictionary<string, object> parsedJsonStr = JsonConvert.DeserializeObject<Dictionary<string, object>>(alt.detail);
            if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("WakeWordStartTimeMs1970"))
            {
                return -1;
            }

            return (long)parsedJsonStr["WakeWordStartTimeMs1970"];
        }

        //For too short audio it can throw exception
        public static float GetAverageConfidenceFromJsonDetail(this string detail)
        {
            // Averages confidence over all tokens. Tokens with fewer than 7 entries or an
            // unparsable confidence add nothing but still count in the divisor; e.g. confidences
            // 0.8 and 0.6 plus one short token give 1.4 / 3 ≈ 0.467. Any exception is logged and
            // -1 returned, the same value used for a null detail or no tokens.
            try
            {
                if (detail == null)
                {
                    return -1;
                }

                JObject parsedJsonStr = JToken.Parse(detail) as JObject;
                if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("tokensWithTimeStamps"))
                {
                    return -1;
                }

                JArray tokenDetails = parsedJsonStr["tokensWithTimeStamps"] as JArray;
                if (tokenDetails == null || tokenDetails.Count == 0)
                {
                    return -1;
                }

                float sumConfidences = 0;
                foreach (var tokenData in tokenDetails)
                {
                    var tokenArray = tokenData as JArray;
                    if (tokenArray != null && tokenArray.Count >= 7)
                    {
                        // Expects index 6 to be a JSON object with a "confidence" field, parsed
                        // with the invariant culture so "0.85" reads the same under any locale.
                        if (float.TryParse(tokenArray[6].Value<string>("confidence"), NumberStyles.Float, CultureInfo.InvariantCulture, out var confidence))
                        {
                            sumConfidences += confidence;
                        }
                    }
                }
                return sumConfidences / tokenDetails.Count;
            }
            catch (Exception ex)
            {
                _log.Warn(ex);
                return -1;
            }
        }

       /// <summary>
       /// Returns the end time of the last token, e.g. 1840 for the sample below; -1 for a null
       /// detail, no tokens, a last entry with fewer than 3 items, or any logged failure.
       /// </summary>
       public static long GetLastTokenEndTimeOffset(this string detail)
            {
                try
                {
                    if (detail == null)
                    {
                        return -1;
                    }
    
                    JObject parsedJsonStr = JToken.Parse(detail) as JObject;
                    if (parsedJsonStr == null || !parsedJsonStr.ContainsKey("tokensWithTimeStamps"))
                    {
                        return -1;
                    }
    
                    JArray tokenDetails = parsedJsonStr["tokensWithTimeStamps"] as JArray;
                    if (tokenDetails == null || tokenDetails.Count == 0)
                    {
                        return -1;
                    }

                    //Token details format
                    //"tokensWithTimeStamps": [["ONE",0,720],["TWO",720,1200],["THREE",1200,1840]],
                    // token[2] represents end timestamp
                    var lastToken = tokenDetails.Last as JArray;
                    if (lastToken == null || lastToken.Count < 3)
                    {
                        return -1;
                    }

                    // Explicit JToken-to-long conversion; a non-numeric end value throws and is
                    // handled by the catch.
                    return (long)lastToken[2];
                    
                   
                }
                catch (Exception ex)
                {
                    _log.Warn("Failed to get last token timestamp", ex);
                }

                return -1;
            }
        #endregion
    }
}
