using System;
using System.Reflection;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// Voice commands kept registered as grammar fields with the current recognizer, as in
    /// FieldManagerGeneric, but committed on the recognizer itself, as this manager is built before
    /// the recording control.
    /// </summary>
    public abstract class GrammarFieldManager : FieldManagerGeneric
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected GrammarFieldManager(DictationResultManager dictationResultManager)
            : base(dictationResultManager)
        {
        }

        protected override void CommitChanges(IAsyncRecognizer recognizer)
        {
            try
            {
                recognizer.commitChanges();
            }
            catch (Exception ex)
            {
                _log.Error("failed to commit the field changes", ex);
            }
        }
    }
}
