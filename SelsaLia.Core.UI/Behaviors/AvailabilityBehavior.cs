/*
 * Keeps a Label's text in step with the macro group and macro attached to it, turning them into a
 * string through AvailabilityConverter. Each attached property here has a change callback, and
 * every callback goes into one PopulateText routine. That routine rebuilds the text from all
 * current values whenever any one of them changes. The properties are the group, the macro, the
 * tooltip mode, the same-as-group flag and a last-build timestamp. The same pass also builds a
 * tooltip form of the string and hands it to ToolTipBehavior when that behavior is enabled on the
 * label.
 */
using System;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Converters;
using SelsaLia.Core.UI.Element;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class AvailabilityBehavior : BehaviorBase<Label>
    {
        /// <summary>
        /// Stored on the Label itself, not on the behavior instance; the callback fires only when
        /// the stored value actually changes, so assigning the same group again does not refresh
        /// the text.
        /// </summary>
        public static readonly BindableProperty MacroGroupProperty =
    BindableProperty.CreateAttached(nameof(MacroGroup), typeof(MacroGroup), typeof(AvailabilityBehavior), null, propertyChanged: OnMacroGroupChanged);

        public static readonly BindableProperty MacroProperty =
    BindableProperty.CreateAttached(nameof(Macro), typeof(Macro), typeof(AvailabilityBehavior), null, propertyChanged: OnMacroChanged);

        /// <summary>
        /// When true, the label's own Text is produced in tooltip form; the separate tooltip
        /// message below is built in tooltip form either way.
        /// </summary>
        public static readonly BindableProperty IsToolTipProperty =
   BindableProperty.CreateAttached("IsToolTip", typeof(bool), typeof(AvailabilityBehavior), false, propertyChanged: OnToolTipChanged);

        /// <summary>
        /// Defaults to true, so a label that never sets it still passes true to the converter.
        /// </summary>
        public static readonly BindableProperty AddSameAsGroupProperty =
BindableProperty.CreateAttached("AddSameAsGroup", typeof(bool), typeof(AvailabilityBehavior), true, propertyChanged: OnAddSameAsGroupChanged);


        /// <summary>
        /// Its value is never passed to the converter; changing it, for instance from MinValue to a
        /// new build time, only makes PopulateText run again with the other properties' current
        /// values.
        /// </summary>
        public static readonly BindableProperty LastBuildProperty =
    BindableProperty.CreateAttached("LastBuild", typeof(DateTime), typeof(AvailabilityBehavior), DateTime.MinValue, BindingMode.OneWay, null, OnLastBuildChanged);


        private static void OnMacroGroupChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopulateText(bindable);
        }

        public static void SetMacroGroup(BindableObject view, MacroGroup value)
        {
            view.SetValue(MacroGroupProperty, value);
        }

        public static MacroGroup GetMacroGroup(BindableObject view)
        {
            return (MacroGroup)view.GetValue(MacroGroupProperty);
        }


        private static void OnMacroChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopulateText(bindable);
        }

        public static void SetMacro(BindableObject view, Macro value)
        {
            view.SetValue(MacroProperty, value);
        }

        public static Macro GetMacro(BindableObject view)
        {
            return (Macro)view.GetValue(MacroProperty);
        }

        private static void OnToolTipChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopulateText(bindable);
        }

        public static void SetIsToolTip(BindableObject view, bool value)
        {
            view.SetValue(IsToolTipProperty, value);
        }

        public static bool GetIsToolTip(BindableObject view)
        {
            return (bool)view.GetValue(IsToolTipProperty);
        }

        private static void OnAddSameAsGroupChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopulateText(bindable);
        }

        public static void SetAddSameAsGroup(BindableObject view, bool value)
        {
            view.SetValue(AddSameAsGroupProperty, value);
        }

        public static bool GetAddSameAsGroup(BindableObject view)
        {
            return (bool)view.GetValue(AddSameAsGroupProperty);
        }



        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);

            MacroGroup availability = GetMacroGroup(bindable);
        }

        protected override void OnDetachingFrom(Label bindable)
        {
            base.OnDetachingFrom(bindable);
        }


        /// <summary>
        /// All four inputs are read fresh from the label on every call, so the order in which the
        /// attached properties are set changes only how many rebuilds happen, not the final text;
        /// bindables that are not Labels are ignored.
        /// </summary>
        private static void PopulateText(BindableObject view)
        {
            if (view is Label label)
            {
                MacroGroup availability = GetMacroGroup(label);
                Macro macro = GetMacro(label);
                bool isToolTip = GetIsToolTip(label);
                bool addSameAsGroup = GetAddSameAsGroup(label);
                var converter = new AvailabilityConverter();
                // The converter result is cast directly to string, so for these inputs it has to
                // return a string or null.
                label.Text = (string)converter.Convert(availability, macro, typeof(string), isToolTip, addSameAsGroup);
                var toolTipConverter = new AvailabilityConverter();

                // Tooltip mode is forced here so the hover message is the tooltip form even when
                // the visible text is not.
                var toolTipString = (string)toolTipConverter.Convert(availability, macro, typeof(string), true, addSameAsGroup);

                // The message is pushed only if ToolTipBehavior is already enabled at this moment;
                // enabling it later leaves the message unset until one of these properties changes
                // again.
                if (ToolTipBehavior.GetIsEnabled(label))
                {
                    ToolTipBehavior.SetMessage(label, toolTipString);
                    ToolTipBehavior.SetIsFlipped(label, true);
                }
            }
        }

        #region LastBuild

        public static void SetDateTime(BindableObject view, DateTime value)
        {
            view.SetValue(LastBuildProperty, value);
        }

        public static DateTime GetDateTime(BindableObject view)
        {
            return (DateTime)view.GetValue(LastBuildProperty);
        }

        private static void OnLastBuildChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PopulateText(bindable);
        }

        #endregion
    }
}
