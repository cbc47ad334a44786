using System;

namespace SelsaLia.Core.DictationTarget.DictationResultGenerator
{
    /// <summary>
    /// In-memory alternative of a DictationResult. Like the result, it has no native object
    /// behind it.
    /// </summary>
    public class DictationResultAlternative : Interop.AnyModalCaptureCLR.IAsyncResultAlternative
    {
        public float confidence { get; set; }
        public string detail { get; set; }
        public string fieldId { get; set; }
        /// <summary>
        /// A generated alternative is final, so its partial-result field is its field.
        /// </summary>
        public string fieldIdForPartialResult => fieldId;
        public string fieldType { get; set; }
        public string text { get; set; }

        public string toString()
        {
            return $"fieldId={fieldId} fieldType={fieldType} confidence={confidence} text='{text}'";
        }

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }
}
