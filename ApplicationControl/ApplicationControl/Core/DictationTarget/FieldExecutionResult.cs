/*
 * Records the outcome of running a recognized command as three read-only flags, with four preset
 * combinations.
 */
namespace ApplicationControl.Core.DictationTarget
{
    public class FieldExecutionResult
    {
        public bool Handled { get; }
        public bool MustUpdateFields { get; }
        public bool ExecutionFailure { get; }

        public FieldExecutionResult(bool handled, bool mustUpdateFields, bool failed)
        {
            Handled = handled;
            MustUpdateFields = mustUpdateFields;
            ExecutionFailure = failed;
        }

        /// <summary>
        /// Each preset is an expression-bodied property, so every access builds a new instance.
        /// </summary>
        public static FieldExecutionResult Unhandled => new FieldExecutionResult(false, false, false);
        public static FieldExecutionResult Handled_NoUpdate => new FieldExecutionResult(true, false, false);
        public static FieldExecutionResult Handled_UpdateFields => new FieldExecutionResult(true, true, false);
        /// <summary>
        /// Failed sets all three flags, so Handled alone does not separate a failure from a
        /// success; callers must also check ExecutionFailure.
        /// </summary>
        public static FieldExecutionResult Failed => new FieldExecutionResult(true, true, true);
    }
}
