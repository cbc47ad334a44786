/*
 * Highlights a ContentView when its two attached strings name the same group, giving it a fixed
 * highlight colour and otherwise a transparent background. Both properties share one change
 * callback, and each change compares the two current values.
 */
using System;
using ApplicationControl.Core;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Behaviors
{
    public class CurrentSelectionColorBehavior : BehaviorBase<ContentView>
    {
        public static readonly BindableProperty MacroGroupProperty =
    BindableProperty.CreateAttached("MacroGroup", typeof(string), typeof(CurrentSelectionColorBehavior), null, propertyChanged: OnMacroGroupChanged);

        /// <summary>
        /// Routed to the same callback as MacroGroup because the comparison needs both values, so
        /// either one changing re-evaluates the highlight.
        /// </summary>
        public static readonly BindableProperty GroupNameProperty =
    BindableProperty.CreateAttached("GroupName", typeof(string), typeof(CurrentSelectionColorBehavior), null, propertyChanged: OnMacroGroupChanged);

        private static void OnMacroGroupChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SetVisible(bindable);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Only BackgroundColor is changed here, never IsVisible; both strings are read on the
        /// calling thread and captured before the update is passed to UiThreadUtil.Invoke.
        /// </summary>
        public static void SetVisible(BindableObject bindable)
        {
            var macroGroupName = GetMacroGroup(bindable);
            var macroName = GetGroupName(bindable);
            var grid = bindable as ContentView;
            UiThreadUtil.Invoke(() =>
                {
                    if (grid != null)
                    {
                        // Reset first so that a null on either side clears any earlier highlight.
                        grid.BackgroundColor = Color.Transparent;

                        if (macroGroupName != null && macroName != null)
                        {
                            // Case-insensitive under the current culture, so "Work" and "work"
                            // count as the same group and get the highlight colour.
                            var isCurrentGroup = string.Equals(macroName, macroGroupName, StringComparison.CurrentCultureIgnoreCase);
                            grid.BackgroundColor = isCurrentGroup ? Color.FromHex("#75baff") : Color.Transparent;
                        }
                    }
                });
        }

        public static void SetMacroGroup(BindableObject view, string value)
        {
            view.SetValue(MacroGroupProperty, value);
        }

        public static string GetMacroGroup(BindableObject view)
        {
            return (string)view.GetValue(MacroGroupProperty);
        }

        public static void SetGroupName(BindableObject view, string value)
        {
            view.SetValue(GroupNameProperty, value);
        }

        public static string GetGroupName(BindableObject view)
        {
            return (string)view.GetValue(GroupNameProperty);
        }

        protected override void OnAttachedTo(ContentView bindable)
        {
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(ContentView bindable)
        {
            base.OnDetachingFrom(bindable);
        }
    }
}
