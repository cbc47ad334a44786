/*
 * Implements the capture library's async result interface for text assembled in code rather than
 * captured audio. Alternatives are appended through AddResultAlternative, and the first one added
 * is reported as best. Audio members return fixed values: audioId -1, a null audio stream and a
 * zero pointer. scrubResult and shallowCopy both build a new instance that copies the scalar
 * fields and holds the same alternative objects, and Dispose has nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaLia.Core.DictationTarget.DictationResultGenerator
{
    public class DictationResult : Interop.AnyModalCaptureCLR.IAsyncResult
    {
        readonly System.Collections.Generic.List<DictationResultAlternative> _resultAlts;
        public int audioId { get { return -1; } }
        public int configurationId { get; set; }
        public Interop.AnyModalCaptureCLR.IAsyncResultAlternative[] resultAlternatives 
        { 
            get {
                // ToArray builds a new array on each call, so callers cannot change the internal
                // list through it, though the elements are the same alternative objects.
                return _resultAlts.ToArray();
            } 
        }
        public Interop.AnyModalCaptureCLR.ISampleStream resultAudio { get { return null; } }
        public int resultAudioLength { get; set; }
        public int resultId { get; set; }
        public string sessionId { get; set; }
        public long startTime { get; set; }

        public DictationResult()
        {
            _resultAlts = new System.Collections.Generic.List<DictationResultAlternative>();
        }

        public Interop.AnyModalCaptureCLR.IAsyncResultAlternative getBestResultAlternative()
        {
            // Best means first in insertion order; with no alternatives added this returns null.
            if (_resultAlts?.Count > 0)
                return _resultAlts[0];

            return null;
        }

        public void AddResultAlternative(DictationResultAlternative alternative)
        {
            _resultAlts.Add(alternative);
        }

        /// <summary>
        /// A generated result is always final.
        /// </summary>
        public bool isPartialResult()
        {
            return false;
        }

        /// <summary>
        /// There is no audio to strip, so the scrubbed result is a plain copy.
        /// </summary>
        public Interop.AnyModalCaptureCLR.IAsyncResult scrubResult()
        {
            return shallowCopy();
        }

        /// <summary>
        /// The copy shares the alternatives with this result.
        /// </summary>
        public Interop.AnyModalCaptureCLR.IAsyncResult shallowCopy()
        {
            var copy = new DictationResult
            {
                configurationId = configurationId,
                resultAudioLength = resultAudioLength,
                resultId = resultId,
                sessionId = sessionId,
                startTime = startTime,
            };
            copy._resultAlts.AddRange(_resultAlts);
            return copy;
        }

        public string toString()
        {
            // The null-conditional keeps this working with no alternatives: interpolating null
            // yields an empty string, giving text='' in the output.
            return $"resultId={resultId} sessionId={sessionId} text='{getBestResultAlternative()?.text}'";
        }

        /// <summary>
        /// The result lives only in managed memory: there is no native object behind it.
        /// </summary>
        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }
}
