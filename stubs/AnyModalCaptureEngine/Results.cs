// Stand-in for the speech engine's recognition results, which the tree names through Interop.AnyModalCaptureCLR's
// interfaces and does not hold: a result with its alternatives, best first, as the recognizer
// stand-in (Recognizer.cs) makes them. An alternative's detail is the engine's JSON detail:
//   { "tokensWithTimeStamps": [ [ "word", startMs, endMs, "", null, null, { "confidence": 1.0 } ], ... ],
//     "numTokens": 2, "activeGroup": "dictation" }
// with each word's start and end in milliseconds from the start of the result's audio.
using System;
using System.Linq;

namespace Interop.AnyModalCaptureCLR
{
    public class AsyncResultAlternative : IAsyncResultAlternative
    {
        public float confidence { get; set; }
        public string detail { get; set; }
        public string fieldId { get; set; }
        public string fieldIdForPartialResult => fieldId;
        public string fieldType { get; set; }
        public string text { get; set; }

        public string toString()
        {
            return $"fieldId={fieldId} fieldType={fieldType} confidence={confidence} text={text}";
        }

        public override string ToString()
        {
            return toString();
        }

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class AsyncResult : IAsyncResult
    {
        private readonly IAsyncResultAlternative[] _alternatives;

        internal AsyncResult(IAsyncResultAlternative[] alternatives)
        {
            _alternatives = alternatives;
        }

        public int audioId { get; internal set; }
        public int configurationId { get; set; }
        public IAsyncResultAlternative[] resultAlternatives => _alternatives.ToArray();
        public int resultAudioLength { get; set; }
        public int resultId { get; set; }
        public string sessionId { get; set; }
        /// <summary>
        /// When the result's audio began, in milliseconds since 1970 (UTC).
        /// </summary>
        public long startTime { get; set; }

        /// <summary>
        /// The stand-in's results are made from whole utterances, so none is partial.
        /// </summary>
        public bool isPartialResult() => false;

        public IAsyncResultAlternative getBestResultAlternative()
        {
            return _alternatives.FirstOrDefault();
        }

        public string toString()
        {
            return $"resultId={resultId} audioId={audioId} sessionId={sessionId} best=[{getBestResultAlternative()?.toString()}]";
        }

        public override string ToString()
        {
            return toString();
        }

        /// <summary>
        /// Null: the stand-in's utterances come as text, without audio.
        /// </summary>
        public ISampleStream resultAudio => null;

        public IAsyncResult shallowCopy()
        {
            return new AsyncResult(_alternatives)
            {
                audioId = audioId,
                configurationId = configurationId,
                resultAudioLength = resultAudioLength,
                resultId = resultId,
                sessionId = sessionId,
                startTime = startTime,
            };
        }

        public IAsyncResult scrubResult() => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }
}
