/*
 * Wraps one recognizer result alternative and reads its partial flag, field id and text only on
 * first access, then keeps each value for later reads. The partial flag comes from the isPartial
 * extension, which compares the alternative's field type with "PARTIAL".
 */
using System;
using ApplicationControl.Core.Extensions;
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core.DictationTarget
{
    public class AsyncResultAlternativeData
    {
        private readonly Lazy<bool> _isPartialResult;
        private readonly Lazy<string> _fieldId;
        private readonly Lazy<string> _text;
        
        private readonly IAsyncResultAlternative _asyncResultAlternative;

        public bool IsPartialResult => _isPartialResult.Value;
        public string FieldId => _fieldId.Value;
        public string Text => _text.Value;

        public AsyncResultAlternativeData(IAsyncResultAlternative asyncResultAlternative)
        {
            // A null alternative is rejected here, so every lazy read later can assume a non-null
            // source.
            if (asyncResultAlternative == null)
            {
                throw new ArgumentNullException("asyncResultAlternative");
            }

            _asyncResultAlternative = asyncResultAlternative;

            _isPartialResult = new Lazy<bool>(() => _asyncResultAlternative.isPartial());
            _fieldId = new Lazy<string>(() => _asyncResultAlternative.fieldId);
            _text = new Lazy<string>(() => _asyncResultAlternative.text);
        }
    }
}
