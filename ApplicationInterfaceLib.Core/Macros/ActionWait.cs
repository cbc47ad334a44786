/*
 * Describes a pause step in a macro: a fixed delay, a wait for one of the given window titles, and
 * whether a window that never appears should fail the macro. The delay kind is chosen by Type.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionWait : ActionBase
    {
        /// <summary>
        /// Fixed delay, in milliseconds. The window timeout beside it is in seconds, so a 2.5
        /// second pause is stored as 2500, while a 30 second window timeout is stored as 30.
        /// </summary>
        public int TimeInMilliseconds { get; set; }
        public int TimeInSecondsForWindow { get; set; }
        public string WindowTitles { get; set; }
        public DelayType Type { get; set; }
        public bool FailWhenWindowNotFound { get; set; }

        /// <summary>
        /// Every property is a value type or an immutable string, so copying each one produces an
        /// independent clone.
        /// </summary>
        public override IMacroAction CloneDeep()
        {
            return new ActionWait()
            {
                TimeInMilliseconds = this.TimeInMilliseconds,
                TimeInSecondsForWindow = this.TimeInSecondsForWindow,
                WindowTitles = this.WindowTitles,
                Type = this.Type,
                FailWhenWindowNotFound = this.FailWhenWindowNotFound,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue
            };
        }

        public override bool Equals(IMacroAction obj)
        {
            ActionWait other = obj as ActionWait; 

            if (other == null) 
            {
                return false;
            }

            // All five wait settings must match for equality. The inherited parameter name and
            // value are not compared, although CloneDeep copies them.
            return other.TimeInMilliseconds == this.TimeInMilliseconds &&
                   other.TimeInSecondsForWindow == this.TimeInSecondsForWindow &&
                   other.WindowTitles == this.WindowTitles &&
                   other.Type == this.Type && 
                   other.FailWhenWindowNotFound == this.FailWhenWindowNotFound;
        }
    }
}
