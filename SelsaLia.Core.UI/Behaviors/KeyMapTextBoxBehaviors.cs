/*
 * Defines an attached IsDictationEnabled flag that any bindable object can carry, defaulting to
 * true when it has never been set.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class KeyMapTextBoxBehaviors : BehaviorBase<View>
    {
        public static readonly BindableProperty IsDictationEnabledProperty =
            BindableProperty.CreateAttached("IsDictationEnabled", typeof(bool), typeof(KeyMapTextBoxBehaviors),
                true);

        public static void SetIsDictationEnabled(BindableObject obj, bool value)
        {
            obj.SetValue(IsDictationEnabledProperty, value);
        }

        public static bool GetIsDictationEnabled(BindableObject obj)
        {
            // A null object yields false rather than the property's true default.
            return (bool)(obj?.GetValue(IsDictationEnabledProperty) ?? false);
        }
    }
}
