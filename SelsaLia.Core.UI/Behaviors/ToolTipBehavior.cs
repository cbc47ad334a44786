using System.Linq;
using SelsaLia.Core.UI.Effects;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    /// <summary>
    /// Attached properties for the hover tooltip. IsEnabled adds or removes a ToolTipEffect on the
    /// view; the platform effect reads the other properties each time the pointer enters, so they
    /// can change while the tooltip is enabled.
    /// </summary>
    public class ToolTipBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty IsEnabledProperty =
            BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(ToolTipBehavior), false, propertyChanged: OnIsEnabledChanged);

        /// <summary>
        /// Null or empty shows no tooltip.
        /// </summary>
        public static readonly BindableProperty MessageProperty =
            BindableProperty.CreateAttached("Message", typeof(string), typeof(ToolTipBehavior), null);

        /// <summary>
        /// False shows the tooltip on the view's top edge, true on its bottom edge.
        /// </summary>
        public static readonly BindableProperty IsFlippedProperty =
            BindableProperty.CreateAttached("IsFlipped", typeof(bool), typeof(ToolTipBehavior), false);

        /// <summary>
        /// "error" and "info" replace the three colours below with fixed ones.
        /// </summary>
        public static readonly BindableProperty TypeProperty =
            BindableProperty.CreateAttached("Type", typeof(string), typeof(ToolTipBehavior), null);

        /// <summary>
        /// The colours default to those of the "info" type, so a tooltip with only a message looks
        /// like an info tooltip.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(ToolTipBehavior), Color.FromRgb(230, 230, 230));

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(ToolTipBehavior), Color.FromRgb(64, 64, 64));

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.CreateAttached("BorderColor", typeof(Color), typeof(ToolTipBehavior), Color.FromRgb(192, 192, 192));

        /// <summary>
        /// True makes the platform parse the message text and wrap it at 300 points.
        /// </summary>
        public static readonly BindableProperty ParseTextProperty =
            BindableProperty.CreateAttached("ParseText", typeof(bool), typeof(ToolTipBehavior), false);

        /// <summary>
        /// Keeps at most one ToolTipEffect per view. Targets that are not a View are ignored.
        /// </summary>
        private static void OnIsEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            if (view == null)
            {
                return;
            }

            var effect = view.Effects.FirstOrDefault(x => x is ToolTipEffect);
            if ((bool)newValue)
            {
                if (effect == null)
                {
                    view.Effects.Add(new ToolTipEffect());
                }
            }
            else if (effect != null)
            {
                view.Effects.Remove(effect);
            }
        }

        public static bool GetIsEnabled(BindableObject view)
        {
            return (bool)view.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(BindableObject view, bool value)
        {
            view.SetValue(IsEnabledProperty, value);
        }

        public static string GetMessage(BindableObject view)
        {
            return (string)view.GetValue(MessageProperty);
        }

        public static void SetMessage(BindableObject view, string value)
        {
            view.SetValue(MessageProperty, value);
        }

        public static bool GetIsFlipped(BindableObject view)
        {
            return (bool)view.GetValue(IsFlippedProperty);
        }

        public static void SetIsFlipped(BindableObject view, bool value)
        {
            view.SetValue(IsFlippedProperty, value);
        }

        public static string GetType(BindableObject view)
        {
            return (string)view.GetValue(TypeProperty);
        }

        public static Color GetBackgroundColor(BindableObject view)
        {
            return (Color)view.GetValue(BackgroundColorProperty);
        }

        public static Color GetTextColor(BindableObject view)
        {
            return (Color)view.GetValue(TextColorProperty);
        }

        public static Color GetBorderColor(BindableObject view)
        {
            return (Color)view.GetValue(BorderColorProperty);
        }

        public static bool GetParseText(BindableObject view)
        {
            return (bool)view.GetValue(ParseTextProperty);
        }
    }
}
